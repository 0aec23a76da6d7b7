// Простая замена входа в систему: пользователь берётся из настройки InspectorId без пароля, права — строки данных.
using System;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Security;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Контекст вошедшего пользователя: инспектор, его инспекция и права.
    /// </summary>
    public static class Current
    {
        public static Inspector Inspector { get; private set; }

        public static Inspectorate Inspectorate { get; private set; }

        public static UserRights UserRights { get; private set; } = new UserRights();

        public static long Inspector_Id => Inspector?.Id ?? 0;

        public static long Inspectorate_Id => Inspectorate?.Id ?? 0;

        public static int InspectorateCode => Inspectorate?.Code ?? 0;

        /// <summary>Пользователь работает в региональном управлении (инспекция с кодом 0).</summary>
        public static bool IsMain => Inspectorate != null && Inspectorate.Code == 0;

        public static byte RegionCode => Inspectorate?.RegionCode ?? 0;

        /// <summary>
        /// Есть ли у пользователя право right на таблицу table (или на все таблицы).
        /// </summary>
        public static bool UserHasRights(string table, string right) => UserRights.Has(table, right);

        /// <summary>
        /// Вход инспектора: загружает его, его инспекцию и права из файла данных.
        /// </summary>
        public static void SignIn(long inspectorId)
        {
            var uow = new UnitOfWork(false);
            var inspector = new InspectorDAO(uow).GetById(inspectorId);
            if (inspector == null || inspector.IsUserDeleted)
            {
                throw new InvalidOperationException($"Инспектор с кодом {inspectorId} не найден");
            }
            var rights = new UserRights();
            foreach (var right in uow.Set<UserRight>().Where(x => x.Inspector_Id == inspectorId))
            {
                rights.Add(right.TableName, right.Right);
            }
            Inspector = inspector;
            Inspectorate = inspector.Inspectorate;
            UserRights = rights;
        }
    }
}
