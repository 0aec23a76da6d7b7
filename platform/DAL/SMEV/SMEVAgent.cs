using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.DAL.SMEV
{
    /// <summary>
    /// Настройки участника ГИС ГМП на сервисе СМЭВ.
    /// </summary>
    public class GisGmpInfo
    {
        /// <summary>Код участника (шестнадцатеричный); пусто, если не задан.</summary>
        public string SenderIdentifire { get; set; }
    }

    /// <summary>
    /// Агент сервиса СМЭВ: настройки ГИС ГМП хранятся региональной опцией.
    /// </summary>
    public class SMEVAgent
    {
        /// <summary>Региональная опция с кодом участника ГИС ГМП.</summary>
        public const long GisGmpSenderOptionId = 300;

        public GisGmpInfo GetGisGmpInfo()
        {
            using (var uow = new UnitOfWork(false))
            {
                return new GisGmpInfo { SenderIdentifire = new RegionOptionDAO(uow).Get(GisGmpSenderOptionId)?.ValueData?.Trim() ?? string.Empty };
            }
        }
    }
}
