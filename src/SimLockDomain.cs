/*
 * Maps rows of TBLSIMLOCK, keyed by IMEI, holding an MCC value and the user, date and time of the
 * last change.
 */
using System;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.DLLService
{
    [Serializable]
    [TableMap("TBLSIMLOCK", "IMEI")]
    public class SimLockDomain : DomainObject
    {
        [FieldMap("IMEI", typeof(string), 40, false)]
        public string IMEI;

        [FieldMap("MCC", typeof(string), 40, true)]
        public string MCC;

        /// <summary>
        /// Numeric date and time, filled from DBDate and DBTime when AddDemo inserts a row.
        /// </summary>
        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MDATE = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MTIME = 0;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MUSER;
    }
}
