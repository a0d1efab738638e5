/*
 * Generic table manager: a subclass supplies the column list, table name and row/value mapping,
 * and the base builds SELECT, INSERT, UPDATE and DELETE text from them. It runs that text on the
 * Database and turns reader rows into models marked Unchanged. Writes go through Update(T), which
 * chooses the statement from the model's EditState, binds one @parameter per field and raises the
 * static Inserted, Updated or Deleted event. The list and UpdateTrans variants wrap Update in a
 * transaction only when they begin it themselves. After its first write an instance listens to
 * Database transaction events so UpdateTransactionBeendet fires on commit, and the next
 * transaction begin resets this.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public abstract class BaseManager<T> : IManager<T> where T : class, IModel
    {
        /// <summary>
        /// Static in a generic class, so there is one counter per T. It numbers the instances to
        /// give each its Id for log lines.
        /// </summary>
        private static int _zähler;

        /// <summary>
        /// Being static in a generic class, each of these events exists once per T. Subscribers
        /// hear writes from every manager instance of that type, and the sender is the model rather
        /// than the manager.
        /// </summary>
        public static event EventHandler<EventArgs>? Updated;
        public static event EventHandler<EventArgs>? Deleted;
        public static event EventHandler<EventArgs>? Inserted;
        /// <summary>
        /// Raised on commit with the manager as sender, and only by instances that wrote since the
        /// last transaction begin.
        /// </summary>
        public static event EventHandler<EventArgs>? UpdateTransactionBeendet;
        /// <summary>
        /// Cache for the SELECT text, built on the first call to _getSelectSQL and reused by this
        /// instance.
        /// </summary>
        private string? _sql;

        [NotNull] protected Database Db;
        /// <summary>
        /// Set by Update after a write and cleared at the next TransactionBegin.
        /// </summary>
        protected bool DataChanged;

        protected BaseManager([NotNull] Database db)
        {
            // A null db throws at once, so later null checks on Db only guard against subclasses
            // reassigning it.
            Db = db ?? throw new ArgumentNullException(nameof(db));

            // The static Database events are subscribed only by Update, once this instance writes,
            // and given up at the next transaction begin, so they do not keep every manager alive.
            Id = ++_zähler;
        }

        ~BaseManager()
        {
            // Removing a handler that is not subscribed has no effect, so this is fine after
            // DatabaseOnTransactionBegin has already unsubscribed.
            Database.TransactionBegin -= DatabaseOnTransactionBegin;
            Database.TransactionCommit -= DatabaseOnTransactionCommit;
        }

        public int Id { get; }

        private void DatabaseOnTransactionCommit(object? sender, EventArgs eventArgs)
        {
            if (DataChanged)
            {
                Log("BaseManager.DatabaseOnTransactionCommit()");
                if (UpdateTransactionBeendet != null)
                {
                    Log("Und nicht null!");
                    UpdateTransactionBeendet.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void DatabaseOnTransactionBegin(object? sender, EventArgs eventArgs)
        {
            DataChanged = false;
            Database.TransactionBegin -= DatabaseOnTransactionBegin;
            Database.TransactionCommit -= DatabaseOnTransactionCommit;
        }

        [NotNull]
        public Database Database => Db;

        [NotNull]
        protected abstract List<TabField> _GetFields();

        [NotNull]
        protected abstract object[] _ItemToValues(T item);

        [NotNull]
        protected abstract T _ValuesToItem([NotNull] object[] values);

        protected abstract string _GetTabName();

        public virtual T Select(int id, bool mustExists = false)
        {
            var sql = _getSelectSQL();
            sql = sql + " WHERE id=" + id;

            var items = Select(sql);
            if (items.Count != 1)
            {
                if (mustExists)
                {
                    throw new ApplicationException($"Mit der sql={sql} existieren {items.Count} Einträge!");
                }
                return default!;
            }

            return items[0];
        }

        [NotNull]
        public virtual List<T> Select()
        {
            var sql = _getSelectSQL();
            return Select(sql);
        }

        [NotNull]
        protected List<T> Select(string sql)
        {
            if (Db == null)
            {
                throw new ArgumentNullException(nameof(Db));
            }

            var data = Db;
            bool closeOnExit = !data.IsOpen();

            List<T> liste;
            try
            {
                if (closeOnExit)
                {
                    data.Open();
                }
                using (var reader = Db.GetDataReader(sql))
                {
                    liste = _getDataFromReader(reader);
                }
            }
            finally
            {
                if (closeOnExit)
                {
                    data.Close();
                }
            }

            return liste;
        }
        public int DeleteAll()
        {
            var sql = "Delete from " + _GetTabName();
            if (Db == null)
            {
                throw new NullReferenceException("Db");
            }
            int ret = Db.Execute(sql, CommandType.Text);
            return ret;
        }

        public virtual int Update([NotNull] List<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            var modifiedList = list.FindAll(x => x != null && x.EditState != EditState.Unchanged).ToList();
            if (modifiedList.Count == 0)
            {
                return 0;
            }

            if (Db == null)
            {
                throw new NullReferenceException("Db");
            }

            var data = Db;
            bool closeOnExit = !data.IsOpen();
            int ret = 0;
            try
            {
                if (closeOnExit)
                {
                    data.Open();
                    data.BeginTransaction();
                }

                // Sums the per-item results, and for inserts those are new ids, not row counts.
                // For example, two inserts that get ids 7 and 8 give 15. The first exception stops
                // the loop, and the rollback happens only if this method began the transaction.
                ret += modifiedList.Sum(Update);
                if (closeOnExit)
                {
                    data.Commit();
                }
            }
            catch
            {
                if (closeOnExit)
                {
                    data.Rollback();
                }
                throw;
            }
            finally
            {
                if (closeOnExit && data.IsOpen())
                {
                    data.Close();
                }
            }

            return ret;
        }
        public virtual int UpdateTrans([NotNull] List<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            var modifiedList = list.FindAll(x => x != null && x.EditState != EditState.Unchanged).ToList();
            if (modifiedList.Count == 0)
            {
                return 0;
            }

            if (Db == null)
            {
                throw new NullReferenceException("Db");
            }

            var data = Db;
            if (!data.IsOpen())
            {
                throw new ApplicationException("Update aufgerufen aber die Datenbank ist nicht geöffnet!");
            }

            bool closeOnExit = !data.TransactionIsOpen();
            int ret = 0;
            try
            {
                if (closeOnExit)
                {
                    data.BeginTransaction();
                }

                ret += modifiedList.Sum(Update);
                if (closeOnExit)
                {
                    data.Commit();
                }
            }
            catch
            {
                if (closeOnExit)
                {
                    data.Rollback();
                }
                throw;
            }

            return ret;
        }
        public virtual int UpdateTrans([NotNull] T model)
        {
            Log("BaseManager.UpdateTrans()");
            Logger.IndentLevel++;
            if (Db == null)
            {
                throw new NullReferenceException("Db");
            }

            int ret;
            var data = Db;
            if (!data.IsOpen())
            {
                throw new ApplicationException("Update aufgerufen aber die Datenbank ist nicht geöffnet!");
            }

            bool closeOnExit = !data.TransactionIsOpen();
            try
            {
                if (closeOnExit)
                {
                    data.BeginTransaction();
                }

                ret = Update(model);
                if (closeOnExit)
                {
                    data.Commit();
                }
            }
            catch
            {
                if (closeOnExit)
                {
                    if (data.TransactionIsOpen())
                    {
                        data.Rollback();
                    }
                }
                throw;
            }
            finally
            {
                Logger.IndentLevel--;
                Log("BaseManager.UpdateTrans()-Finisch");
            }

            return ret;
        }

        public virtual int Update([NotNull] T model)
        {
            Log("BaseManager.Update()");
            Logger.IndentLevel++;
            string sql;
            string msg;

            switch (model.EditState)
            {
                case EditState.New:
                    if (!IstInsertErlaubt(model, out msg))
                    {
                        throw new ApplicationException(msg);
                    }

                    sql = _getInsertSQL(model);
                    break;
                case EditState.Modified:
                    if (!IstUpdateErlaubt(model, out msg))
                    {
                        throw new ApplicationException(msg);
                    }
                    sql = _getUpdateSQL(model);
                    break;
                case EditState.Deleted:
                    sql = _getDeleteSQL(model);
                    break;
                default:
                    return 0;
            }

            // Binds every field, even for a DELETE whose text uses only the key parameters.
            var prms = _getParameter(model);

            if (sql == null)
            {
                throw new NullReferenceException("An dieser Stelle darf sql niemals null sein!");
            }

            int ret = _ExecuteDB(sql, prms);
            // For an insert, _ExecuteDB returned the identity, so the model takes its new Id here.
            if (model.EditState == EditState.New)
            {
                model.Id = ret;
            }
            // DataChanged doubles as a record that this instance is subscribed, so the handlers
            // are added once between two transaction begins rather than once per write.
            if (!DataChanged)
            {
                Database.TransactionBegin += DatabaseOnTransactionBegin;
                Database.TransactionCommit += DatabaseOnTransactionCommit;
            }
            DataChanged = true;
            // Raised before the zero check, so listeners are told of the write even when the next
            // line then throws.
            PublishEvent(model);
            // A result of 0 means nothing changed, for example an UPDATE or DELETE whose Id is no
            // longer in the table, and this is treated as an error.
            if (ret == 0)
            {
                throw new ApplicationException("_Execute hat keine Daten geändert;SQL=" + sql);
            }

            Logger.IndentLevel--;
            Log("BaseManager.Update()-Finisch");
            return ret;
        }

        private void PublishEvent([NotNull] T model)
        {
            Log("BaseManager.PublishEvent()");
            Logger.IndentLevel++;
            var empty = EventArgs.Empty;
            switch (model.EditState)
            {
                case EditState.Modified:
                    Updated?.Invoke(model, empty);
                    break;
                case EditState.New:
                    Inserted?.Invoke(model, empty);
                    break;
                case EditState.Deleted:
                    Deleted?.Invoke(model, empty);
                    break;
            }
            Logger.IndentLevel--;
            Log("BaseManager.PublishEvent()-Finisch");
        }

        protected virtual bool IstUpdateErlaubt(T item, out string message)
        {
            message = "";
            return true;
        }
        protected virtual bool IstInsertErlaubt(T item, out string message)
        {
            message = "";
            return true;
        }

        protected virtual DbParameter[] _getParameter(T model)
        {
            var values = _ItemToValues(model);
            var fields = _GetFields();
            var parameters = new DbParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (fields[i] == null)
                {
                    throw new NullReferenceException($"fields[i], wo i=={i} ist null!");
                }
                var name = "@" + fields[i].Name;
                parameters[i] = Db.GetParameter(name, fields[i].DataType, values[i]);
            }

            return parameters;
        }

        [NotNull]
        protected virtual string _getSelectSQL()
        {
            if (string.IsNullOrEmpty(_sql))
            {
                var sb = new StringBuilder();
                var fields = _GetFields();
                sb.Append("{0}SELECT ");
                for (int i = 0; i < fields.Count; i++)
                {
                    if (fields[i] == null)
                    {
                        throw new NullReferenceException($"fields[i], wo i=={i} ist null!");
                    }
                    sb.Append("{0}   ");
                    sb.Append(fields[i].Name);
                    sb.Append(i < fields.Count - 1 ? ", " : " ");
                }

                sb.Append("{0}FROM");
                sb.Append("{0}  {1} ");

                _sql = string.Format(sb.ToString(), Environment.NewLine, _GetTabName());
            }
            return _sql;
        }

        protected virtual string _getInsertSQL(T data)
        {
            var sb = new StringBuilder();
            var fields = _GetFields();
            sb.Append("{0}INSERT INTO {1} ");
            sb.Append("{0}( ");
            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i] == null)
                {
                    throw new NullReferenceException($"fields[i], wo i=={i} ist null!");
                }
                if (!fields[i].AutoField)
                {
                    sb.Append("{0}   ");
                    sb.Append(fields[i].Name);
                    sb.Append(i < fields.Count - 1 ? ", " : " ");
                }
            }

            sb.Append("{0}) VALUES (");
            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i] == null)
                {
                    throw new NullReferenceException($"fields[i], wo i=={i} ist null!");
                }
                if (!fields[i].AutoField)
                {
                    sb.Append("{0}   ");
                    sb.Append("@" + fields[i].Name);
                    sb.Append(i < fields.Count - 1 ? ", " : " ");
                }
            }

            sb.Append("{0}) ");
            return string.Format(sb.ToString(), Environment.NewLine, _GetTabName());
        }

        protected virtual string _getUpdateSQL(T model)
        {
            var sb = new StringBuilder();
            var fields = _GetFields();
            sb.Append("{0}UPDATE {1} SET");

            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i] == null)
                {
                    throw new NullReferenceException($"fields[i], wo i=={i} ist null!");
                }
                if (fields[i].Updateable)
                {
                    sb.Append("{0} ");
                    sb.Append(
                        $"{fields[i].Name} = @{fields[i].Name}");
                    sb.Append(i < fields.Count - 1 ? ", " : " ");
                }
            }

            sb.Append(_getWhere(fields));
            return string.Format(sb.ToString(), Environment.NewLine, _GetTabName());
        }

        [NotNull]
        protected virtual string _getWhere([NotNull] List<TabField> fields)
        {
            var sb = new StringBuilder();

            var elements = fields.FindAll(x => x != null && x.PrimaryKey);

            for (int i = 0; i < elements.Count; i++)
            {
                if (fields[i] == null)
                {
                    throw new NullReferenceException($"fields[i], wo i=={i} ist null!");
                }
                sb.Append(i == 0 ? "{0}WHERE" : "{0}AND");
                sb.Append("{0}  ");
                sb.Append(
                    $"{fields[i].Name} = @{fields[i].Name}");
            }

            return string.Format(sb.ToString(), Environment.NewLine);
        }

        protected virtual string _getDeleteSQL(T model)
        {
            var sb = new StringBuilder();
            var fields = _GetFields();
            sb.Append("{0}DELETE FROM ");
            sb.Append("{0}  {1} ");
            sb.Append(_getWhere(fields));
            return string.Format(sb.ToString(), Environment.NewLine, _GetTabName());
        }

        [NotNull]
        protected virtual List<T> _getDataFromReader([NotNull] IDataReader reader)
        {
            var fields = _GetFields();
            var liste = new List<T>();
            while (reader.Read())
            {
                var row = new object[fields.Count()];
                for (var i = 0; i < row.Length; i++)
                {
                    row[i] = reader[i];
                }
                var e = _ValuesToItem(row);
                e.EditState = EditState.Unchanged;
                e.Constructed();
                liste.Add(e);
            }

            return liste;
        }

        protected int _ExecuteDB([NotNull] string sql, params DbParameter[] pars)
        {
            Log("BaseManager._ExecuteDB()");
            Logger.IndentLevel++;
            if (Db == null)
            {
                throw new NullReferenceException("Db");
            }

            int ret;
            var data = Db;
            bool closeOnExit = !data.IsOpen();
            try
            {
                if (closeOnExit)
                {
                    data.Open();
                }

                ret = data.Execute(sql, CommandType.Text, pars);
                // Detection is by substring on the lowercased text. When SELECT @@IDENTITY returns
                // a non-zero value, that value replaces the affected-row count as the result.
                if (sql.ToLower().Contains("insert"))
                {
                    var i = int.Parse(Db.GetScalar("SELECT @@IDENTITY")!.ToString()!);
                    if (i != 0)
                    {
                        ret = i;
                    }
                }
            }
            finally
            {
                if (closeOnExit)
                {
                    data.Close();
                }

                Logger.IndentLevel--;
                Log("BaseManager._ExecuteDB()-Finisch");
            }
            return ret;
        }

        private void Log(string str)
        {
            Logger.Log($"{_GetTabName()}-{Id}-{str}");
        }
    }
}
