/*
 * Maps rows of TBLQCN, keyed by SN, that link a unit's serial number to a file name and an
 * optional opcode, stamped with a numeric date and time.
 */
using System;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.DLLService
{
    [Serializable]
    [TableMap("TBLQCN", "SN")]
    public class QcnDomain : DomainObject
    {
        [FieldMap("SN", typeof(string), 40, false)]
        public string SN;

        [FieldMap("FileName", typeof(string), 40, true)]
        public string FileName;

        [FieldMap("Opcode", typeof(string), 40, true)]
        public string Opcode;

        /// <summary>
        /// The date is held as an eight-digit number and the time as up to six digits, matching
        /// DBDate and DBTime.
        /// </summary>
        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MDATE = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MTIME = 0;

    }
}
