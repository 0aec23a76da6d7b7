using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// Базовый DAO сущности T на единице работы.
    /// </summary>
    public class BaseDAO<T> where T : DomainObject, new()
    {
        public BaseDAO(UnitOfWork uow)
        {
            Context = uow;
        }

        protected UnitOfWork Context { get; }

        protected List<T> Items => Context.Set<T>();

        public virtual T Create() => Context.Add(new T());

        /// <summary>
        /// Запись по идентификатору (и помеченная на удаление в этом контексте до сохранения); null, если нет.
        /// </summary>
        public virtual T GetById(long id) => Items.FirstOrDefault(x => x.Id == id) ?? Context.Find<T>(id);

        public virtual List<T> GetAll() => Items;

        public void DeleteFromLocal(T item) => Context.Remove(item);

        /// <summary>Удаляет запись (для копии — запись контекста с тем же Id) и сохраняет; при отказе запись остаётся в контексте.</summary>
        public virtual void DeleteAndCommit(T item)
        {
            if (item == null)
            {
                throw new InvalidOperationException("Запись не найдена");
            }
            var entity = Context.IsNew(item) ? item : GetById(item.Id) ?? item;
            Context.Remove(entity);
            try
            {
                Context.SaveChanges();
            }
            catch
            {
                Context.Add(entity);
                throw;
            }
        }

        public void DeleteAndCommit(long id) => DeleteAndCommit(Find(id));

        public void DeleteAndCommit(List<T> items)
        {
            items.ForEach(Context.Remove);
            Context.SaveChanges();
        }

        /// <summary>
        /// Помечает запись удалённой в контексте (сохранится при SaveChanges).
        /// </summary>
        public virtual void Delete(long id) => Context.Remove(Find(id));

        /// <summary>
        /// Удаляет запись; при commit сохраняет изменения сразу.
        /// </summary>
        public void Delete(T item, bool commit, bool b2, bool b3)
        {
            if (commit)
            {
                DeleteAndCommit(item);
            }
            else
            {
                Context.Remove(item);
            }
        }

        public void Load() => Context.Reload(typeof(T));

        public bool IsLocal(long id) => Items.Any(x => x.Id == id && Context.IsNew(x));

        private T Find(long id) => GetById(id) ?? throw new InvalidOperationException("Запись не найдена");
    }
}
