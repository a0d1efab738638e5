/*
 * Generic mapper between one database table and one item type. A subclass supplies the column
 * list, the table name and the conversions between an item and an object array in column order.
 * From these the base builds SELECT, INSERT, UPDATE and DELETE text and runs it through Db.
 * Reading turns each reader row into an item marked Unchanged. Writing picks the statement from
 * each item's EditState and binds one parameter per column. Every database method opens the
 * connection only if it was closed and closes only what it opened, so callers can group several
 * calls on a connection they have already opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Lib.Enums;
using Lib.Model;


namespace Lib.DB.Update._2016
{
    public abstract class BaseManager2016<T> : IManager2016<T> where T : class, IModel2016
    {
        /// <summary>
        /// Shared by all statements of this manager; its open or closed state decides who owns the
        /// connection and any transaction in the methods below.
        /// </summary>
        protected Database Db;
        /// <summary>
        /// Cache for the SELECT text. It is filled on the first call of _getSelectSQL and never
        /// rebuilt, so _GetFields and _GetTabName must return the same values for the life of the
        /// manager.
        /// </summary>
        private string _sql;
        /// <summary>
        /// liefert die Felder, die in der Änderungstabelle unterstützt werden.
        /// Das erste Feld ist die Id
        /// </summary>
        /// <returns></returns>
        protected abstract List<TabField> _GetFields();

        /// <summary>
        /// wandelt ein Item in ein Objektarray um, um es in die Datenbank schreiben zu können 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected abstract object[] _ItemToValues(T item);

        /// <summary>
        /// wandelt ein Objektarray, das man von einem Reader der Datenbank erhält, in ein Item um
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected abstract T _ValuesToItem(object[] values);

        /// <summary>
        /// die Datenbank
        /// </summary>
        public Database Database
        {
            get { return Db; }
        }

        protected abstract string _GetTabName();

        protected BaseManager2016(Database db)
        {
            Db = db;
        }

        /// <summary>
        /// liefert den Datensatz mit der angegebenen Id zurück,
        /// sofern genau einer passt
        /// </summary>
        /// <param name="id">die Id des Datensatzes</param>
        public T Select(long id)
        {
            var sql = _getSelectSQL();
            // The filter is always on a column named id, whatever the first field in _GetFields is
            // called. The value is a long, so it is concatenated directly into the text.
            sql = sql + " WHERE id=" + id.ToString();

            var liste = Select(sql);
            // Zero rows and more than one row are treated alike and give null.
            if (liste.Count != 1)
                return null;
            return liste[0];


        }

        public virtual List<T> Select()
        {
            var sql = _getSelectSQL();
            return Select(sql);
        }


        /// <summary>
        /// Runs any SELECT whose columns come in _GetFields order, typically _getSelectSQL plus a
        /// WHERE clause added by a caller or subclass.
        /// </summary>
        protected List<T> Select(string sql)
        {
            List<T> rückgabe;
            // Remembered before opening, so the finally block closes the connection only if this
            // call opened it.
            var istOffen = Db.IsOpen();
            try
            {
                if (!istOffen) Db.Open();

                var reader = Db.GetDataReader(sql);

                rückgabe = _getDataFromReader(reader);
                // The reader is fully consumed by _getDataFromReader before it is disposed here.
                reader.Dispose();

            }
            finally
            {
                if (!istOffen) Db.Close();
            }


            return rückgabe;
        }


        /// <summary>
        /// Merkt die Veränderungen
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual int Update(List<T> list)
        {
            // A null list is rejected, while an empty list or a list with no changes returns 0
            // without touching the connection.
            if (list == null) throw new ArgumentNullException("list");
            var veränderungen = list.FindAll(x => x.EditState != EditState.Unchanged).ToList();
            if (veränderungen.Count == 0) return 0;

            // If the caller already has the connection open, no transaction is started here and
            // commit or rollback is left to the caller.
            var istOffen = Db.IsOpen();

            int rückgabe = 0;
            try
            {
                if (!istOffen)
                {
                    Db.Open();
                    Db.BeginTransaction();
                }

                // Method-group call of the virtual Update(T), so subclass overrides such as the
                // Bankkonten one run for each item. For inserts the summed value is what
                // _ExecuteDB returns, which can be an identity value instead of a row count.
                rückgabe += veränderungen.Sum(Update);
                if (!istOffen) Db.Commit();

            }
            catch
            {
                // Rolls back only a transaction this call began, then rethrows the original
                // exception.
                if (!istOffen) Db.Rollback();
                throw;
            }
            finally
            {
                // Checks IsOpen again because the connection may already be closed after a
                // failure.
                if (!istOffen && Db.IsOpen()) Db.Close();
            }
            return rückgabe;

        }

        /// <summary>
        /// merkt die Veränderung
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual int Update(T model)
        {
            string sql;
            // The statement kind follows the item's EditState. This method does not change
            // EditState afterwards.
            switch (model.EditState)
            {
                case EditState.New:
                    sql = _getInsertSQL(model);
                    break;

                case EditState.Modified:
                    sql = _getUpdateSQL(model);
                    break;

                case EditState.Deleted:
                    sql = _getDeleteSQL(model);
                    break;
                // Unchanged items and any other state produce no statement and count as 0.
                default:
                    return 0;
            }

            int rueckgabe;
            // Parameters are built for every field even when the statement uses only some of them,
            // such as the key in DELETE.
            var parameter = _getParameter(model);
            try
            {
                rueckgabe = _ExecuteDB(sql, parameter);
            }
            catch (Exception ex)
            {
                // Lets a subclass wrap or replace the exception with knowledge of the failing
                // item. The default hook returns it unchanged.
                throw ExceptionBearbeiten(ex, model);
            }
            // A statement that reports 0 is turned into an error carrying the SQL text, so a
            // missing key on update or delete does not pass silently.
            if (rueckgabe == 0)
            {
                throw new ApplicationException("_Execute hat keine Daten geändert;SQL=" + sql);
            }

            return rueckgabe;

        }

        /// <summary>
        /// Pairs the item's values with the fields by index, so _ItemToValues must return its
        /// values in _GetFields order and no more values than there are fields. For example, the
        /// value at index 1 is bound as @ plus the name of field 1.
        /// </summary>
        protected virtual DbParameter[] _getParameter(T model)
        {
            var values = _ItemToValues(model);
            var fields = _GetFields();
            var parameter = new DbParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                var name = "@" + fields[i].Name;
                parameter[i] = Db.GetParameter(name, fields[i].DataType, values[i]);
            }
            return parameter;
        }

        /// <summary>
        /// Liefert das Select-SQL-Statement
        /// </summary>
        /// <returns></returns>
        protected virtual string _getSelectSQL()
        {
            // IsNullOrEmpty makes the first call build the text and every later call return the
            // cached string.
            if (string.IsNullOrEmpty(_sql))
            {

                var stringBuilder = new StringBuilder();
                List<TabField> fields = _GetFields();
                // {0} becomes a line break and {1} the table name in the final Format. For the
                // Anrede table this gives SELECT salId, salText FROM [Sonstig - Anrede] spread
                // over several lines.
                stringBuilder.Append("{0}SELECT ");
                for (int i = 0; i < fields.Count; i++)
                {
                    stringBuilder.Append("{0}   ");
                    stringBuilder.Append(fields[i].Name);
                    stringBuilder.Append(i < fields.Count - 1 ? ", " : " ");
                }
                stringBuilder.Append("{0}FROM");
                stringBuilder.Append("{0}  {1} ");
                _sql = string.Format(stringBuilder.ToString(), Environment.NewLine, _GetTabName());
            }
            return _sql;
        }

        /// <summary>
        /// Override point for Update(T). Whatever is returned here is thrown.
        /// </summary>
        protected virtual Exception ExceptionBearbeiten(Exception ex, T item)
        {
            return ex;
        }

        protected virtual string _getInsertSQL(T data)
        {
            var stringBuilder = new StringBuilder();
            List<TabField> fields = _GetFields();
            stringBuilder.Append("{0}INSERT INTO {1} ");
            stringBuilder.Append("{0}( ");
            for (int i = 0; i < fields.Count; i++)
            {
                // Auto fields are left out of both the column list and the VALUES list, and the
                // separator is chosen by the field's position in the full list.
                if (!fields[i].AutoField)
                {
                    stringBuilder.Append("{0}   ");
                    stringBuilder.Append(fields[i].Name);
                    stringBuilder.Append(i < fields.Count - 1 ? ", " : " ");
                }
            }
            stringBuilder.Append("{0}) VALUES (");


            for (int i = 0; i < fields.Count; i++)
            {
                if (!fields[i].AutoField)
                {
                    stringBuilder.Append("{0}   ");
                    stringBuilder.Append("@" + fields[i].Name);
                    stringBuilder.Append(i < fields.Count - 1 ? ", " : " ");
                }
            }
            stringBuilder.Append("{0}) ");
            return string.Format(stringBuilder.ToString(), Environment.NewLine, _GetTabName());
        }

        protected virtual string _getUpdateSQL(T model)
        {
            var stringBuilder = new StringBuilder();
            List<TabField> fields = _GetFields();
            stringBuilder.Append("{0}UPDATE {1} SET");
            for (int i = 0; i < fields.Count; i++)
            {
                // Only updateable fields appear in SET. Their parameters bind the item's current
                // values.
                if (fields[i].Updateable)
                {
                    stringBuilder.Append("{0} ");
                    stringBuilder.Append(string.Format("{0} = @{0}", fields[i].Name));
                    stringBuilder.Append(i < fields.Count - 1 ? ", " : " ");
                }
            }
            stringBuilder.Append("{0}WHERE");
            stringBuilder.Append("{0}  ");
            stringBuilder.Append(string.Format("{0} = @{0}", fields[0].Name)); // die erste Spalte ist per Konvention die Index-Spalte 

            return string.Format(stringBuilder.ToString(), Environment.NewLine, _GetTabName());
        }

        protected virtual string _getDeleteSQL(T model)
        {
            var stringBuilder = new StringBuilder();
            List<TabField> fields = _GetFields();
            stringBuilder.Append("{0}DELETE FROM ");
            stringBuilder.Append("{0}  {1} ");
            stringBuilder.Append("{0}WHERE");
            stringBuilder.Append("{0}  ");
            // DELETE needs only the first field's parameter, even though _getParameter binds all
            // of them.
            stringBuilder.Append(string.Format("{0} = @{0}", fields[0].Name)); // die erste Spalte ist per Konvention die Index-Spalte 

            return String.Format(stringBuilder.ToString(), Environment.NewLine, _GetTabName());
        }

        protected virtual List<T> _getDataFromReader(IDataReader reader)
        {
            var fields = _GetFields();
            var rückgabe = new List<T>();

            while (reader.Read())
            {
                //Objektarray befüllen
                var values = new object[fields.Count()];
                // Columns are read by position, so the SELECT must list the columns in exactly the
                // _GetFields order.
                for (int t = 0; t < values.Length; t++)
                {
                    values[t] = reader[t];
                }

                //Object generieren 
                var item = _ValuesToItem(values);
                // Items built by _ValuesToItem start as New through the EditableViewModel2016
                // constructor. Resetting them here marks loaded rows as unchanged, so Update(List)
                // skips them until they are edited.
                item.EditState = EditState.Unchanged;


                //Hinzufügen
                rückgabe.Add(item);
            }

            return rückgabe;
        }

        /// <summary>
        ///  Führt ein SQL-Statement aus
        /// liefert als Rückgabewert die Anzahl geänderter Zeilen bzw. bei Inserts den identity-Wert 
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        protected int _ExecuteDB(string sql, DbParameter[] pars)
        {
            int rueckgabe;
            // Same ownership rule as Select: the connection is closed afterwards only if this call
            // opened it, and the identity query below runs on the same open connection.
            var istOffen = Db.IsOpen();
            try
            {
                if (!istOffen)
                {
                    Db.Open();
                }

                rueckgabe = Db.Execute(sql, CommandType.Text, pars);
                // The statement kind is detected by searching the lower-cased SQL text for the
                // word insert.
                if (sql.ToLower().Contains("insert"))
                {
                    // @@IDENTITY returns the last identity value created on this connection. Its
                    // text is parsed as an Int32.
                    int id = Int32.Parse(Db.GetScalar("SELECT @@IDENTITY").ToString());
                    // An identity of 0 keeps the affected-row count as the return value. Otherwise
                    // the new identity replaces it.
                    if (id != 0)
                        rueckgabe = id;
                }
            }
            finally
            {
                if (!istOffen)
                {
                    Db.Close();
                }
            }
            return rueckgabe;
        }


    }
}
