// Замена сервера базы данных: все данные — в одном XML-файле (настройка DataFile).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// Единица работы над XML-файлом данных: свои копии строк, учёт изменений и одна запись.
    /// </summary>
    public class UnitOfWork : IDisposable
    {
        /// <summary>
        /// Shared by every instance in the process: each file read and the whole read-merge-write
        /// of SaveChanges hold it, so two units never interleave their writes.
        /// </summary>
        private static readonly object _fileLock = new object();
        /// <summary>
        /// Cached once resolved; setting it changes the file for all later reads and writes.
        /// </summary>
        private static string _dataFile;
        /// <summary>
        /// Entities loaded from the file, per exact runtime type and Id; these instances are what
        /// IsTracked recognizes, so a copy with the same Id is not tracked.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<long, DomainObject>> _stored = new Dictionary<Type, Dictionary<long, DomainObject>>();
        /// <summary>
        /// Row each entity was last read from or written as; comparing it with ToRow finds changed
        /// entities, and its key attributes tell Relink what a link was before edits.
        /// </summary>
        private readonly Dictionary<DomainObject, XElement> _original = new Dictionary<DomainObject, XElement>(RefComparer.Instance);
        /// <summary>
        /// New entities in order of discovery, which is the order they receive Ids; _addedSet
        /// mirrors it for reference lookups.
        /// </summary>
        private readonly List<DomainObject> _added = new List<DomainObject>();
        private readonly HashSet<DomainObject> _addedSet = new HashSet<DomainObject>(RefComparer.Instance);
        private readonly HashSet<DomainObject> _deleted = new HashSet<DomainObject>(RefComparer.Instance);
        /// <summary>
        /// Last read document; Ensure builds a newly needed type from it, so that type reflects the
        /// file as of that read.
        /// </summary>
        private XDocument _doc;
        private bool _trackerEnabled;

        public UnitOfWork() : this(true)
        {
        }

        public UnitOfWork(bool trackerEnabled)
        {
            _trackerEnabled = trackerEnabled;
        }

        /// <summary>
        /// Путь к файлу данных (по умолчанию — настройка DataFile относительно папки программы).
        /// </summary>
        public static string DataFile
        {
            // A relative setting is combined with the program folder; an absolute path in the
            // setting is used as is, since Path.Combine returns a rooted second part unchanged.
            get => _dataFile ?? (_dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFile"] ?? "DaldeNiaData.xml"));
            set => _dataFile = value;
        }

        public string GetTableName<T>() => typeof(T).Name;

        /// <summary>
        /// Включает или выключает поиск новых связанных сущностей при каждом запросе; изменения сохраняются в любом случае.
        /// </summary>
        public void TrackerEnabled(bool enabled) => _trackerEnabled = enabled;

        public bool IsNew(DomainObject entity) => _addedSet.Contains(entity);

        public List<T> Set<T>() where T : DomainObject
        {
            // Loads T's rows on first use; with tracking on, Detect first registers entities newly
            // attached to loaded ones. The result is a new snapshot list: saved rows of exactly T
            // not marked deleted, then pending entities of T or a subtype; adding to it registers
            // nothing.
            Ensure(typeof(T));
            if (_trackerEnabled)
            {
                Detect();
            }
            return _stored[typeof(T)].Values.Where(x => !_deleted.Contains(x)).Concat(_added).OfType<T>().ToList();
        }

        public T Add<T>(T entity) where T : DomainObject
        {
            Ensure(entity.GetType());
            // Registers the entity as new unless it is already pending or is the loaded instance;
            // in every case a deletion mark is cleared, which lets a removed entity be put back,
            // as BaseDAO.DeleteAndCommit does after a failed save.
            if (!IsNew(entity) && !IsTracked(entity))
            {
                AddNew(entity);
            }
            _deleted.Remove(entity);
            return entity;
        }

        public void Remove<T>(T entity) where T : DomainObject
        {
            // Unknown objects, including copies of a loaded row, are ignored; a pending new entity
            // is simply dropped from the inserts.
            if (entity == null || !(IsNew(entity) || IsTracked(entity)))
            {
                return;
            }
            if (_addedSet.Remove(entity))
            {
                _added.RemoveAll(x => ReferenceEquals(x, entity));
            }
            _deleted.Add(entity);
            // Takes the entity out of each parent collection paired with one of its navigations;
            // the navigation values themselves stay set.
            foreach (var nav in Meta.Of(entity.GetType()).Navs.Where(n => n.Pair != null))
            {
                var parent = nav.Get(entity);
                if (parent != null)
                {
                    nav.Pair.Remove(parent, entity);
                }
            }
            // Строка, добавленная в коллекцию без навигационного свойства, уходит из каждой коллекции, что её держит.
            if (Meta.Of(entity.GetType()).Navs.Any(n => n.Pair != null && n.Get(entity) != null))
            {
                return;
            }
            // Only types already loaded are scanned, with pending owners of each type included.
            foreach (var type in _stored.Keys.ToList())
            {
                foreach (var coll in Meta.Of(type).Colls.Where(c => c.Elem.IsInstanceOfType(entity)))
                {
                    foreach (var owner in _stored[type].Values.Concat(_added.Where(x => x.GetType() == type)).Where(x => coll.Contains(x, entity)).ToList())
                    {
                        coll.Remove(owner, entity);
                    }
                }
            }
        }

        public void SaveChanges()
        {
            // Runs whatever the tracking switch says, so new entities reachable from loaded ones
            // are always inserted.
            Detect();
            lock (_fileLock)
            {
                // Changes are merged into a freshly read file, so rows this unit did not touch
                // keep whatever another unit last wrote.
                var fresh = ReadFile();
                foreach (var group in _added.GroupBy(x => x.GetType()).ToList())
                {
                    // Next Id per type is above both the file's highest and any loaded key; e.g.
                    // file Ids 3 and 7 with a loaded 5 give new entities 8, 9 and so on; an empty
                    // table starts at 1.
                    long next = Rows(fresh, group.Key).Select(RowId).Concat(_stored[group.Key].Keys).DefaultIfEmpty(0).Max();
                    foreach (var e in group)
                    {
                        e.Id = ++next;
                    }
                }
                var live = Live().ToList();
                // Maps each child to the owner whose collection currently holds it, per collection
                // property; a child held by two owners keeps the last one visited.
                var owners = new Dictionary<Meta.Coll, Dictionary<DomainObject, DomainObject>>();
                foreach (var p in live)
                {
                    foreach (var coll in Meta.Of(p.GetType()).Colls)
                    {
                        if (!owners.TryGetValue(coll, out var map))
                        {
                            owners[coll] = map = new Dictionary<DomainObject, DomainObject>(RefComparer.Instance);
                        }
                        foreach (DomainObject c in coll.Items(p))
                        {
                            map[c] = p;
                        }
                    }
                }
                // Relink runs after Ids are assigned, so keys of links to new parents receive real
                // Ids.
                foreach (var c in live)
                {
                    Relink(c, owners);
                }
                // Cascade: anything whose paired navigation points at a doomed entity is doomed
                // too, repeated until a pass adds nothing, so grandchildren follow; e.g. removing
                // an act dooms its rows, then their sub-rows.
                var doomed = new HashSet<DomainObject>(_deleted, RefComparer.Instance);
                for (bool more = true; more;)
                {
                    more = false;
                    foreach (var c in Live().Where(x => !doomed.Contains(x)).ToList())
                    {
                        if (Meta.Of(c.GetType()).Navs.Any(n => n.Pair != null && n.Get(c) is DomainObject p && doomed.Contains(p)))
                        {
                            doomed.Add(c);
                            more = true;
                        }
                    }
                }
                // Runs before the file is touched, so a refused deletion throws with the file
                // unchanged.
                CheckReferences(fresh, doomed);
                // Cascaded entities go through Remove so they leave collections like explicit
                // removals.
                foreach (var c in doomed.Where(x => !_deleted.Contains(x)).ToList())
                {
                    Remove(c);
                }
                var written = new Dictionary<DomainObject, XElement>(RefComparer.Instance);
                // The key TypeName#Id lets updates and deletions find a file row in one lookup.
                var index = new Dictionary<string, XElement>();
                foreach (var r in fresh.Root.Elements())
                {
                    index[r.Name.LocalName + "#" + RowId(r)] = r;
                }
                // Only loaded instances have rows; new entities removed before saving have none.
                foreach (var e in _deleted.Where(IsTracked))
                {
                    index.TryGetValue(e.GetType().Name + "#" + e.Id, out var r);
                    r?.Remove();
                }
                foreach (var e in Live())
                {
                    var row = ToRow(e);
                    // Unchanged entities are skipped, so a row that another unit rewrote keeps its
                    // newer content.
                    if (_original.TryGetValue(e, out var old) && SameRow(old, row))
                    {
                        continue;
                    }
                    index.TryGetValue(e.GetType().Name + "#" + e.Id, out var stored);
                    // New entities are always appended; a loaded entity whose row is gone from the
                    // file is appended too, recreating it.
                    if (stored != null && !IsNew(e))
                    {
                        stored.ReplaceWith(row);
                    }
                    else
                    {
                        fresh.Root.Add(row);
                    }
                    written[e] = row;
                }
                // Written while the lock is still held; the saved document becomes the base for
                // types loaded later.
                fresh.Save(DataFile);
                _doc = fresh;
                // Local state changes only after a successful write: removed rows are forgotten,
                // new entities become loaded instances under their Ids, written rows become the
                // new originals.
                foreach (var e in _deleted.Where(IsTracked))
                {
                    _stored[e.GetType()].Remove(e.Id);
                    _original.Remove(e);
                }
                foreach (var e in _added)
                {
                    _stored[e.GetType()][e.Id] = e;
                }
                foreach (var pair in written)
                {
                    _original[pair.Key] = pair.Value;
                }
                _added.Clear();
                _addedSet.Clear();
                _deleted.Clear();
            }
        }

        public void Dispose()
        {
            // Discards only pending inserts and removals; loaded entities and edits made to them
            // stay in memory.
            _added.Clear();
            _addedSet.Clear();
            _deleted.Clear();
        }

        /// <summary>
        /// Перечитывает сохранённые строки типа: неизменённые копии обновляются, новые строки добавляются, исчезнувшие убираются.
        /// </summary>
        internal void Reload(Type type)
        {
            Ensure(type);
            lock (_fileLock)
            {
                _doc = ReadFile();
            }
            var map = _stored[type];
            var rows = Rows(_doc, type).ToDictionary(RowId);
            foreach (var e in map.Values.ToList())
            {
                // A loaded entity is dropped only when its row vanished from the file, it is not
                // marked deleted and it has no local edits; it is detached, then its deletion mark
                // is cleared so a later save does not remove it again.
                if (!_deleted.Contains(e) && SameRow(_original[e], ToRow(e)) && !rows.ContainsKey(e.Id))
                {
                    Remove(e);
                    _deleted.Remove(e);
                    map.Remove(e.Id);
                    _original.Remove(e);
                }
            }
            var meta = Meta.Of(type);
            foreach (var row in rows.Values)
            {
                // Local edits and pending deletions win over the file: such entities are not
                // refreshed.
                if (map.TryGetValue(RowId(row), out var e) && (_deleted.Contains(e) || !SameRow(_original[e], ToRow(e))))
                {
                    continue;
                }
                if (e == null)
                {
                    map[RowId(row)] = e = (DomainObject)Activator.CreateInstance(type);
                }
                // Leaves current parent collections before Fill changes the keys, so Link can add
                // it under the new parent.
                foreach (var nav in meta.Navs.Where(n => n.Pair != null && n.Get(e) != null))
                {
                    nav.Pair.Remove(nav.Get(e), e);
                }
                Fill(e, row);
                foreach (var nav in meta.Navs)
                {
                    Link(e, nav);
                }
            }
        }

        /// <summary>
        /// Searches only loaded instances, so rows marked deleted are found but pending new
        /// entities are not.
        /// </summary>
        internal T Find<T>(long id) where T : DomainObject
        {
            Ensure(typeof(T));
            return _stored[typeof(T)].TryGetValue(id, out var e) ? (T)e : null;
        }

        private void AddNew(DomainObject entity)
        {
            _added.Add(entity);
            _addedSet.Add(entity);
        }

        /// <summary>
        /// Every entity that would exist after saving: loaded ones not marked deleted, then pending
        /// new ones.
        /// </summary>
        private IEnumerable<DomainObject> Live() => _stored.Values.SelectMany(m => m.Values).Where(x => !_deleted.Contains(x)).Concat(_added);

        private bool IsTracked(DomainObject e) => _stored.TryGetValue(e.GetType(), out var map) && map.TryGetValue(e.Id, out var x) && ReferenceEquals(x, e);

        /// <summary>
        /// An entity with an Id that belongs to no loaded row of this unit, such as one loaded
        /// elsewhere; links to it are kept but its collections are never edited.
        /// </summary>
        private bool IsForeign(DomainObject e) => e.Id != 0 && !IsTracked(e) && !IsNew(e);

        /// <summary>
        /// The map is registered before target types load, so mutually referencing types stop
        /// recursing. Rows are built first, then each navigation's target type is loaded and
        /// linked, and collection element types are loaded so their rows link back into these
        /// entities' collections.
        /// </summary>
        private void Ensure(Type type)
        {
            if (_stored.ContainsKey(type))
            {
                return;
            }
            if (_doc == null)
            {
                lock (_fileLock)
                {
                    _doc = ReadFile();
                }
            }
            var map = _stored[type] = new Dictionary<long, DomainObject>();
            foreach (var row in Rows(_doc, type))
            {
                var e = (DomainObject)Activator.CreateInstance(type);
                Fill(e, row);
                map[e.Id] = e;
            }
            var meta = Meta.Of(type);
            foreach (var nav in meta.Navs)
            {
                Ensure(nav.Target);
                foreach (var e in map.Values)
                {
                    Link(e, nav);
                }
            }
            foreach (var coll in meta.Colls)
            {
                Ensure(coll.Elem);
            }
        }

        private void Fill(DomainObject e, XElement row)
        {
            foreach (var p in Meta.Of(e.GetType()).Scalars)
            {
                var a = row.Attribute(p.Name);
                // Every scalar is set, a missing attribute to null, matching ToRow, which omits
                // null values.
                p.SetValue(e, a == null ? null : Parse(a.Value, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
            }
            _original[e] = row;
        }

        private void Link(DomainObject e, Meta.Nav nav)
        {
            // Key 0 or null means no parent; a key not found among loaded rows also leaves the
            // navigation null.
            var id = Key(nav.Fk.GetValue(e));
            DomainObject parent = null;
            if (id != null && _stored.TryGetValue(nav.Target, out var map))
            {
                map.TryGetValue(id.Value, out parent);
            }
            nav.Prop.SetValue(e, parent);
            if (parent != null && nav.Pair != null && !nav.Pair.Contains(parent, e))
            {
                nav.Pair.Add(parent, e);
            }
        }

        /// <summary>
        /// Находит новые сущности, достижимые из учтённых через навигационные свойства и коллекции.
        /// </summary>
        private void Detect()
        {
            // Starts from pending entities and every loaded entity of a type with links; each
            // newly reached entity is queued so its own links are followed too.
            var queue = new Queue<DomainObject>(_added);
            foreach (var pair in _stored.ToList())
            {
                var meta = Meta.Of(pair.Key);
                if (meta.Navs.Count + meta.Colls.Count > 0)
                {
                    foreach (var e in pair.Value.Values)
                    {
                        Visit(e, meta, queue);
                    }
                }
            }
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                Visit(e, Meta.Of(e.GetType()), queue);
            }
        }

        private void Visit(DomainObject e, Meta meta, Queue<DomainObject> queue)
        {
            // Entities marked deleted are not explored, so new children reachable only through
            // them are not inserted.
            if (_deleted.Contains(e))
            {
                return;
            }
            foreach (var nav in meta.Navs)
            {
                Reach(nav.Get(e) as DomainObject, queue);
            }
            foreach (var coll in meta.Colls)
            {
                foreach (var x in coll.Items(e))
                {
                    Reach(x as DomainObject, queue);
                }
            }
        }

        private void Reach(DomainObject x, Queue<DomainObject> queue)
        {
            // Only Id 0 marks an entity as new; one with any other Id is left alone.
            if (x != null && x.Id == 0 && !_addedSet.Contains(x) && !_deleted.Contains(x))
            {
                Ensure(x.GetType());
                AddNew(x);
                queue.Enqueue(x);
            }
        }

        /// <summary>
        /// Согласует X_Id, навигационное свойство и членство в коллекции родителя: побеждает то, что изменено.
        /// </summary>
        private void Relink(DomainObject c, Dictionary<Meta.Coll, Dictionary<DomainObject, DomainObject>> owners)
        {
            foreach (var nav in Meta.Of(c.GetType()).Navs)
            {
                // orig is the key in the stored row, null for a new entity; fk is the current key,
                // cur the current navigation, owner the parent whose paired collection now holds
                // c.
                long? orig = _original.TryGetValue(c, out var row) ? Key(Parse(row.Attribute(nav.Fk.Name)?.Value, typeof(long))) : null;
                long? fk = Key(nav.Fk.GetValue(c));
                var cur = nav.Get(c) as DomainObject;
                var target = cur;
                DomainObject owner = null, old = null;
                if (nav.Pair != null && owners.TryGetValue(nav.Pair, out var pairOwners))
                {
                    pairOwners.TryGetValue(c, out owner);
                    old = owner;
                }
                // Navigation untouched (null with no stored key, or still the stored, saved
                // parent): a changed key picks the parent, else membership in a collection, else
                // removal from the parent's collection clears the link. Otherwise the changed
                // navigation wins. Example: stored Parent_Id 5, key set to 8: target becomes
                // loaded row 8, and c leaves 5's collection and joins 8's.
                if (cur == null ? orig == null : cur.Id == orig && !IsNew(cur))
                {
                    if (fk != orig)
                    {
                        target = null;
                        if (fk != null && _stored.TryGetValue(nav.Target, out var map))
                        {
                            map.TryGetValue(fk.Value, out target);
                        }
                    }
                    else if (owner != null)
                    {
                        target = owner;
                    }
                    else if (nav.Pair != null && cur != null && !IsForeign(cur) && !nav.Pair.Contains(cur, c))
                    {
                        target = null;
                    }
                }
                if (old != null && old != target)
                {
                    nav.Pair.Remove(old, c);
                }
                // Collections of foreign parents are not edited.
                if (nav.Pair != null && target != null && !IsForeign(target) && !nav.Pair.Contains(target, c))
                {
                    nav.Pair.Add(target, c);
                }
                nav.Prop.SetValue(c, target);
                // The key becomes the target's Id, or 0 for a non-nullable key without target,
                // unless nothing resolved, the navigation is null before and after, and the key
                // was edited; then the edited key, such as one naming a row not loaded here, is
                // kept.
                if (target != null || cur != target || fk == orig)
                {
                    nav.Fk.SetValue(c, target == null && Nullable.GetUnderlyingType(nav.Fk.PropertyType) == null ? 0L : (object)target?.Id);
                }
            }
        }

        /// <summary>
        /// Как внешний ключ в базе: строку, на которую по X_Id ссылается строка, остающаяся после записи, удалить нельзя.
        /// </summary>
        private void CheckReferences(XDocument fresh, HashSet<DomainObject> doomed)
        {
            // Only loaded instances have rows that could be referenced.
            var gone = doomed.Where(IsTracked).ToList();
            if (gone.Count == 0)
            {
                return;
            }
            // Surviving changed entities are checked in their new form, so clearing a key in the
            // same save releases the reference.
            var changed = Live().Where(e => !doomed.Contains(e) && !(_original.TryGetValue(e, out var old) && SameRow(old, ToRow(e)))).ToList();
            var own = new HashSet<string>(gone.Concat(changed).Select(e => e.GetType().Name + "#" + e.Id));
            // Every concrete DomainObject type of that assembly is scanned, loaded here or not,
            // because its file rows may hold the key; e.g. removing row 4 while any surviving row
            // has the matching X_Id="4" throws.
            foreach (var type in typeof(DomainObject).Assembly.GetTypes().Where(t => typeof(DomainObject).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var rows = Rows(fresh, type).Where(r => !own.Contains(type.Name + "#" + RowId(r))).Concat(changed.Where(e => e.GetType() == type).Select(ToRow)).ToList();
                foreach (var nav in Meta.Of(type).Navs)
                {
                    var ids = new HashSet<string>(rows.Select(r => r.Attribute(nav.Fk.Name)?.Value));
                    var used = gone.FirstOrDefault(d => nav.Target.IsInstanceOfType(d) && ids.Contains(Format(d.Id)));
                    if (used != null)
                    {
                        throw new InvalidOperationException(string.Format("Запись таблицы {0} не удалена: на неё ссылаются записи таблицы {1}.", used.GetType().Name, type.Name));
                    }
                }
            }
        }

        private XDocument ReadFile()
        {
            // Callers hold _fileLock. A missing data file is created from SeedData.xml in the
            // program folder; without a seed an empty Data document is returned and the file first
            // appears on the next save.
            if (!File.Exists(DataFile))
            {
                var seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SeedData.xml");
                if (File.Exists(seed))
                {
                    File.Copy(seed, DataFile);
                }
                else
                {
                    return new XDocument(new XElement("Data"));
                }
            }
            return XDocument.Load(DataFile);
        }

        /// <summary>
        /// 0 counts as no reference, like null.
        /// </summary>
        private static long? Key(object value) => value is long id && id != 0 ? id : (long?)null;

        /// <summary>
        /// Rows are matched by the type's short name only.
        /// </summary>
        private static IEnumerable<XElement> Rows(XDocument doc, Type type) => doc.Root.Elements(type.Name);

        /// <summary>
        /// A row without an Id reads as 0.
        /// </summary>
        private static long RowId(XElement row) => (long)Parse(row.Attribute("Id")?.Value ?? "0", typeof(long));

        /// <summary>
        /// Attribute order does not matter; because null values are omitted, changing a value to or
        /// from null changes the count.
        /// </summary>
        private static bool SameRow(XElement a, XElement b) =>
            a.Attributes().Count() == b.Attributes().Count() && b.Attributes().All(x => a.Attribute(x.Name)?.Value == x.Value);

        /// <summary>
        /// Id comes first because Scalars is ordered with Id first.
        /// </summary>
        private static XElement ToRow(DomainObject e) =>
            new XElement(e.GetType().Name, Meta.Of(e.GetType()).Scalars.Select(p => (p.Name, Value: p.GetValue(e)))
                .Where(x => x.Value != null).Select(x => new XAttribute(x.Name, Format(x.Value))));

        /// <summary>
        /// Dates use the round-trip format so ticks and Kind survive; other values use invariant
        /// culture, e.g. 1.5 and not 1,5.
        /// </summary>
        private static string Format(object value) => value is DateTime d ? d.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// A missing value stays null; enums accept names or numbers.
        /// </summary>
        private static object Parse(string text, Type type)
        {
            if (text == null)
            {
                return null;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return type == typeof(Guid) ? Guid.Parse(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Описание отображения сущности: хранимые свойства, навигационные свойства и дочерние коллекции.
        /// </summary>
        private sealed class Meta
        {
            /// <summary>
            /// A type's entry is cached before its links are paired, so the recursive Of calls for
            /// mutually referencing types get the partly built entry instead of looping; the lock
            /// is re-entrant on one thread.
            /// </summary>
            private static readonly Dictionary<Type, Meta> _cache = new Dictionary<Type, Meta>();
            public List<PropertyInfo> Scalars;
            public List<Nav> Navs = new List<Nav>();
            public List<Coll> Colls = new List<Coll>();

            public static Meta Of(Type type)
            {
                lock (_cache)
                {
                    if (_cache.TryGetValue(type, out var meta))
                    {
                        return meta;
                    }
                    var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead).ToList();
                    meta = _cache[type] = new Meta
                    {
                        Scalars = props.Where(p => p.CanWrite && p.GetSetMethod() != null && IsScalar(p.PropertyType)).OrderBy(p => p.Name != "Id").ToList()
                    };
                    foreach (var p in props.Where(p => p.CanWrite && typeof(DomainObject).IsAssignableFrom(p.PropertyType)))
                    {
                        // A navigation counts only with a writable long or long? property named
                        // after it plus _Id; without one the reference is neither stored nor
                        // linked.
                        var fk = props.FirstOrDefault(f => f.Name == p.Name + "_Id" && f.CanWrite && (Nullable.GetUnderlyingType(f.PropertyType) ?? f.PropertyType) == typeof(long));
                        if (fk != null)
                        {
                            meta.Navs.Add(new Nav { Prop = p, Fk = fk, Target = p.PropertyType, Get = Getter(p) });
                        }
                    }
                    foreach (var p in props.Where(p => p.GetSetMethod() != null))
                    {
                        var elem = p.PropertyType.IsGenericType && p.PropertyType.GetGenericArguments().Length == 1 ? p.PropertyType.GetGenericArguments()[0] : null;
                        // A collection needs a public setter, one DomainObject type argument and
                        // assignability to ICollection of that type.
                        if (elem != null && typeof(DomainObject).IsAssignableFrom(elem) && typeof(ICollection<>).MakeGenericType(elem).IsAssignableFrom(p.PropertyType))
                        {
                            meta.Colls.Add(new Coll { Prop = p, Elem = elem, Get = Getter(p) });
                        }
                    }
                    foreach (var coll in meta.Colls)
                    {
                        // Paired only when the element type has exactly one navigation to this
                        // type, so with two it stays unpaired; this writes into the child type's
                        // cached Nav.
                        var child = Of(coll.Elem).Navs.Where(n => n.Target.IsAssignableFrom(type)).ToList();
                        if (child.Count == 1)
                        {
                            child[0].Pair = coll;
                        }
                    }
                    foreach (var nav in meta.Navs)
                    {
                        // Pairs the remaining navigations from this side by the same uniqueness
                        // rule.
                        nav.Pair = nav.Pair ?? Of(nav.Target).Colls.FirstOrDefault(c => c.Elem.IsAssignableFrom(type) && Of(c.Elem).Navs.Count(n => n.Target.IsAssignableFrom(nav.Target)) == 1);
                    }
                    return meta;
                }
            }

            /// <summary>
            /// Compiled once per property so values are read without reflection on each call.
            /// </summary>
            private static Func<object, object> Getter(PropertyInfo p)
            {
                var x = Expression.Parameter(typeof(object));
                return Expression.Lambda<Func<object, object>>(Expression.Convert(Expression.Property(Expression.Convert(x, p.DeclaringType), p), typeof(object)), x).Compile();
            }

            private static bool IsScalar(Type t)
            {
                t = Nullable.GetUnderlyingType(t) ?? t;
                return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
            }

            /// <summary>Навигационное свойство X с ключом X_Id.</summary>
            public sealed class Nav
            {
                public PropertyInfo Prop, Fk;
                public Type Target;
                public Coll Pair;
                public Func<object, object> Get;
            }

            /// <summary>Дочерняя коллекция ICollection&lt;C&gt; (свойство с set; вычисляемые списки не в счёт).</summary>
            public sealed class Coll
            {
                public PropertyInfo Prop;
                public Type Elem;
                public Func<object, object> Get;

                /// <summary>
                /// A null collection reads as empty.
                /// </summary>
                public IEnumerable Items(object owner) => (IEnumerable)Get(owner) ?? new object[0];

                /// <summary>
                /// By reference, so another instance with the same Id is not counted.
                /// </summary>
                public bool Contains(object owner, object item) => Items(owner).Cast<object>().Any(x => ReferenceEquals(x, item));

                public void Add(object owner, object item) => Call(owner, "Add", item);

                public void Remove(object owner, object item) => Call(owner, "Remove", item);

                private void Call(object owner, string method, object item)
                {
                    var list = Get(owner);
                    if (list == null)
                    {
                        // A null collection is replaced by a new HashSet of the element type
                        // before adding or removing.
                        Prop.SetValue(owner, list = Activator.CreateInstance(typeof(HashSet<>).MakeGenericType(Elem)));
                    }
                    typeof(ICollection<>).MakeGenericType(Elem).GetMethod(method).Invoke(list, new[] { item });
                }
            }
        }

        /// <summary>Сравнение сущностей по ссылке.</summary>
        private sealed class RefComparer : IEqualityComparer<DomainObject>
        {
            public static readonly RefComparer Instance = new RefComparer();

            public bool Equals(DomainObject x, DomainObject y) => ReferenceEquals(x, y);

            /// <summary>
            /// Identity regardless of any Equals or GetHashCode override, so two instances with the
            /// same Id stay distinct keys.
            /// </summary>
            public int GetHashCode(DomainObject obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
