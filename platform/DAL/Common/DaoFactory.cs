using System;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// Создаёт DAO на заданной единице работы.
    /// </summary>
    public static class DaoFactory
    {
        public static T GetDAO<T>(UnitOfWork uow) => (T)Activator.CreateInstance(typeof(T), uow);
    }
}
