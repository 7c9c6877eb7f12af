using System;
using System.Collections;
using System.Reflection;

namespace SydaDor.eMES.Common.Domain
{
    /// <summary>
    /// Base of every class mapped onto a table by TableMap and FieldMap.
    /// </summary>
    [Serializable]
    public class DomainObject
    {
    }

    /// <summary>
    /// Table of a domain class; keyFields names its key columns, comma separated. Update and
    /// Delete find the row by them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableMapAttribute : Attribute
    {
        public string TableName;
        public string[] KeyFields;

        public TableMapAttribute(string tableName, string keyFields)
        {
            TableName = tableName;
            KeyFields = keyFields.Split(',');
            for (int i = 0; i < KeyFields.Length; i++)
            {
                KeyFields[i] = KeyFields[i].Trim();
            }
        }
    }

    /// <summary>
    /// Column of a public field of a domain class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldMapAttribute : Attribute
    {
        public string FieldName;
        public Type DataType;
        public int DataLength;
        public bool AllowNull;

        public FieldMapAttribute(string fieldName, Type dataType, int dataLength, bool allowNull)
        {
            FieldName = fieldName;
            DataType = dataType;
            DataLength = dataLength;
            AllowNull = allowNull;
        }
    }

    /// <summary>
    /// A statement's text. Values, when given, are bound in order to the statement's Oracle-style
    /// markers (:name), each marker written once.
    /// </summary>
    public class SQLCondition
    {
        public string SQLText;
        public object[] Values;

        public SQLCondition(string sqlText, params object[] values)
        {
            SQLText = sqlText;
            Values = values ?? new object[0];
        }
    }

    public class DomainObjectUtility
    {
        /// <summary>
        /// The mapped column names of a domain class, comma separated and unqualified.
        /// </summary>
        public static string GetDomainObjectFieldsString(Type type)
        {
            ArrayList names = new ArrayList();
            foreach (FieldInfo field in GetMappedFields(type))
            {
                names.Add(GetFieldMap(field).FieldName);
            }
            return string.Join(",", (string[])names.ToArray(typeof(string)));
        }

        public static TableMapAttribute GetTableMap(Type type)
        {
            return (TableMapAttribute)Attribute.GetCustomAttribute(type, typeof(TableMapAttribute));
        }

        public static FieldMapAttribute GetFieldMap(FieldInfo field)
        {
            return (FieldMapAttribute)Attribute.GetCustomAttribute(field, typeof(FieldMapAttribute));
        }

        public static FieldInfo[] GetMappedFields(Type type)
        {
            ArrayList fields = new ArrayList();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (GetFieldMap(field) != null)
                {
                    fields.Add(field);
                }
            }
            return (FieldInfo[])fields.ToArray(typeof(FieldInfo));
        }
    }

    public interface IDomainTransaction
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }

    public interface IDomainQuery
    {
        int GetCount(SQLCondition condition);
    }

    public interface IDomainDataProvider : IDomainTransaction, IDomainQuery
    {
        void Insert(object domainObject);
        void Update(object domainObject);
        void Delete(object domainObject);

        /// <summary>
        /// Each row mapped by column name onto a new object of the type; null when there is no row.
        /// </summary>
        object[] CustomQuery(Type type, SQLCondition condition);

        void CustomExecute(SQLCondition condition);

        /// <summary>
        /// The first column of each row as text; null when there is no row.
        /// </summary>
        object[] GetStringResult(SQLCondition condition);
    }
}
