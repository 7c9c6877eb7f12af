using System;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.Domain.BaseSetting
{
    /// <summary>
    /// Row of TBLUSER keyed by USERCODE.
    /// </summary>
    [Serializable]
    [TableMap("TBLUSER", "USERCODE")]
    public class User : DomainObject
    {
        [FieldMap("USERCODE", typeof(string), 40, false)]
        public string UserCode;

        [FieldMap("USERNAME", typeof(string), 40, true)]
        public string UserName;

        [FieldMap("USERPWD", typeof(string), 40, true)]
        public string UserPassword;
    }

    /// <summary>
    /// Row of TBLRES keyed by RESCODE: a station, its organization and step sequence.
    /// </summary>
    [Serializable]
    [TableMap("TBLRES", "RESCODE")]
    public class Resource : DomainObject
    {
        [FieldMap("RESCODE", typeof(string), 40, false)]
        public string ResourceCode;

        [FieldMap("ORGID", typeof(int), 8, false)]
        public int OrganizationID = 0;

        [FieldMap("SSCODE", typeof(string), 40, true)]
        public string StepSequenceCode;
    }

    /// <summary>
    /// Row of TBLORG keyed by ORGID.
    /// </summary>
    [Serializable]
    [TableMap("TBLORG", "ORGID")]
    public class Organization : DomainObject
    {
        [FieldMap("ORGID", typeof(int), 8, false)]
        public int OrganizationID = 0;

        [FieldMap("ORGDESC", typeof(string), 100, true)]
        public string OrganizationDescription;
    }

    /// <summary>
    /// Row of TBLOP2RES: a resource of an operation.
    /// </summary>
    [Serializable]
    [TableMap("TBLOP2RES", "OPCODE,RESCODE")]
    public class Operation2Resource : DomainObject
    {
        [FieldMap("OPCODE", typeof(string), 40, false)]
        public string OPCode;

        [FieldMap("RESCODE", typeof(string), 40, false)]
        public string ResourceCode;
    }
}
