/*
 * Takes the current time from the database server rather than the local machine, and cleans text
 * input.
 */
using System;
using System.Globalization;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.Web.Helper
{
    /// <summary>
    /// The database server's clock: DBDate as yyyyMMdd, DBTime as HHmmss.
    /// </summary>
    public class DBDateTime
    {
        public DateTime DateTime;
        public int DBDate;
        public int DBTime;
    }

    public class FormatHelper
    {
        public static DBDateTime GetNowDBDateTime(IDomainDataProvider domainDataProvider)
        {
            object[] objs = domainDataProvider.GetStringResult(new SQLCondition("select sysdate from dual"));
            DBDateTime dbDateTime = new DBDateTime();
            // The first returned value is parsed as text with the invariant culture, so the
            // provider must return it in a form DateTime.Parse accepts there.
            dbDateTime.DateTime = DateTime.Parse((string)objs[0], CultureInfo.InvariantCulture);
            dbDateTime.DBDate = int.Parse(dbDateTime.DateTime.ToString("yyyyMMdd"));
            // The formatted digits become an int, so a leading zero is lost: 09:05:07 gives DBTime
            // 90507.
            dbDateTime.DBTime = int.Parse(dbDateTime.DateTime.ToString("HHmmss"));
            return dbDateTime;
        }

        /// <summary>
        /// Trimmed, with single quotes removed; null gives "".
        /// </summary>
        public static string CleanString(string value)
        {
            // Trim runs before quotes are removed, so spaces uncovered by the removal stay: "' a"
            // gives " a".
            return value == null ? string.Empty : value.Trim().Replace("'", string.Empty);
        }
    }
}
