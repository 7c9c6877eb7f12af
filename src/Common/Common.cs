using System.Collections.Generic;
using System.Diagnostics;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Domain.BaseSetting;

namespace SydaDor.eMES.Common
{
    public class Log
    {
        public static void Error(string message)
        {
            Trace.TraceError(message);
        }
    }

    public class GlobalVariables
    {
        /// <summary>
        /// Set by the station calls from the resource's organization; what the actions write
        /// carries the first one's id.
        /// </summary>
        public static List<Organization> CurrentOrganizations = new List<Organization>();

        public static int CurrentOrganizationID
        {
            get { return CurrentOrganizations.Count > 0 ? CurrentOrganizations[0].OrganizationID : 0; }
        }
    }

    /// <summary>
    /// Lookups the facades share.
    /// </summary>
    public class FacadeHelper
    {
        private readonly IDomainDataProvider _domainDataProvider;

        public FacadeHelper(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
        }

        /// <summary>
        /// The first row of the type's table that meets the condition (which may end in an order
        /// by), or null.
        /// </summary>
        public object GetObject(System.Type type, string condition, params object[] values)
        {
            string sql = string.Format("select * from (select {0} from {1} where {2}) where rownum = 1",
                DomainObjectUtility.GetDomainObjectFieldsString(type), DomainObjectUtility.GetTableMap(type).TableName, condition);
            object[] objs = _domainDataProvider.CustomQuery(type, new SQLCondition(sql, values));
            return objs == null ? null : objs[0];
        }

        /// <summary>
        /// The first value of the query's first column, or null.
        /// </summary>
        public string GetString(string sql, params object[] values)
        {
            object[] objs = _domainDataProvider.GetStringResult(new SQLCondition(sql, values));
            return objs == null ? null : (string)objs[0];
        }
    }
}
