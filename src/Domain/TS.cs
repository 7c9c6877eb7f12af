using System;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.Domain.TS
{
    /// <summary>
    /// Row of TBLTS keyed by TSID: a repair record of a card posted NG, tsstatus_new until repaired.
    /// </summary>
    [Serializable]
    [TableMap("TBLTS", "TSID")]
    public class TS : DomainObject
    {
        [FieldMap("TSID", typeof(string), 40, false)]
        public string TSID;

        [FieldMap("RCARD", typeof(string), 40, false)]
        public string RunningCard;

        [FieldMap("RCARDSEQ", typeof(decimal), 10, false)]
        public decimal RunningCardSequence = 0;

        [FieldMap("MOCODE", typeof(string), 40, true)]
        public string MOCode;

        [FieldMap("MODELCODE", typeof(string), 40, true)]
        public string ModelCode;

        [FieldMap("OPCODE", typeof(string), 40, true)]
        public string OPCode;

        [FieldMap("RESCODE", typeof(string), 40, true)]
        public string ResourceCode;

        [FieldMap("TSSTATUS", typeof(string), 40, true)]
        public string TSStatus;

        [FieldMap("TSMEMO", typeof(string), 200, true)]
        public string TSMemo;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MaintainUser;

        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MaintainDate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MaintainTime = 0;

        [FieldMap("ORGID", typeof(int), 8, true)]
        public int OrganizationID = 0;
    }

    /// <summary>
    /// Row of TBLTSERRORCODE: an error code, with its group, of a repair record.
    /// </summary>
    [Serializable]
    [TableMap("TBLTSERRORCODE", "TSID,ECGCODE,ECODE")]
    public class TSErrorCode : DomainObject
    {
        [FieldMap("TSID", typeof(string), 40, false)]
        public string TSID;

        [FieldMap("ECGCODE", typeof(string), 40, false)]
        public string ErrorCodeGroup;

        [FieldMap("ECODE", typeof(string), 40, false)]
        public string ErrorCode;

        [FieldMap("RCARD", typeof(string), 40, true)]
        public string RunningCard;
    }
}

namespace SydaDor.eMES.Domain.TSModel
{
    /// <summary>
    /// Row of TBLEC keyed by ECODE.
    /// </summary>
    [Serializable]
    [TableMap("TBLEC", "ECODE")]
    public class ErrorCode : DomainObject
    {
        [FieldMap("ECODE", typeof(string), 40, false)]
        public string ECode;

        [FieldMap("ECDESC", typeof(string), 100, true)]
        public string ECDesc;
    }

    /// <summary>
    /// Row of TBLECG2EC: an error code of an error code group.
    /// </summary>
    [Serializable]
    [TableMap("TBLECG2EC", "ECGCODE,ECODE")]
    public class ErrorCodeGroup2ErrorCode : DomainObject
    {
        [FieldMap("ECGCODE", typeof(string), 40, false)]
        public string ErrorCodeGroup;

        [FieldMap("ECODE", typeof(string), 40, false)]
        public string ErrorCode;
    }
}
