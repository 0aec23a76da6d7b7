using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.Core.Security
{
    /// <summary>
    /// Право инспектора на таблицу (IN, UP, DL...); TableName "*" — на все таблицы.
    /// </summary>
    public class UserRight : DomainObject
    {
        public long Inspector_Id { get; set; }

        public string TableName { get; set; }

        public string Right { get; set; }
    }
}
