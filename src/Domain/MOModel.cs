/*
 * Maps the work-order tables for MAC/BT and IMEI sets, the IMEI replacement log, station test
 * measurements, label print records and item route operations. Each class is a serializable
 * DomainObject whose TableMap gives the table and key and whose FieldMap attributes bind each
 * field to a column with type, length and a flag that is false on key columns. MOFacade reads the
 * sets by work order, card, code or status, ordering by SERIAL, and inserts log, test and print
 * rows; ItemFacade walks route operations by OPSEQ.
 */
using System;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.Domain.MOModel
{
    /// <summary>
    /// Row of TBLMO2MACBT keyed by SERIAL: a MAC/BT set of a work order, NEW until bound to a serial
    /// (APPOINTMENT), then USED.
    /// </summary>
    [Serializable]
    [TableMap("TBLMO2MACBT", "SERIAL")]
    public class MO2MacBT : DomainObject
    {
        /// <summary>
        /// Integer key; MOFacade's lookups order by it, so among several matching sets the lowest
        /// serial comes first.
        /// </summary>
        [FieldMap("SERIAL", typeof(int), 10, false)]
        public int Serial = 0;

        [FieldMap("MOCODE", typeof(string), 40, false)]
        public string MOCode;

        /// <summary>
        /// MAC and BT are optional columns; GetMO2MacBT can filter by MAC, never by BT.
        /// </summary>
        [FieldMap("MAC", typeof(string), 40, true)]
        public string Mac;

        [FieldMap("BT", typeof(string), 40, true)]
        public string BT;

        /// <summary>
        /// CODE1 to CODE3 are extra optional codes of the set that MOFacade never filters on.
        /// </summary>
        [FieldMap("CODE1", typeof(string), 40, true)]
        public string Code1;

        [FieldMap("CODE2", typeof(string), 40, true)]
        public string Code2;

        [FieldMap("CODE3", typeof(string), 40, true)]
        public string Code3;

        /// <summary>
        /// Serial the set is bound to, the column GetMO2MacBTBySerial and GetMO2MacBT filter on.
        /// </summary>
        [FieldMap("SN", typeof(string), 40, true)]
        public string SN;

        /// <summary>
        /// Status text compared by exact value in GetMO2MacBTByMOCodeAndStatus.
        /// </summary>
        [FieldMap("STATUS", typeof(string), 40, true)]
        public string Status;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MaintainUser;

        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MaintainDate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MaintainTime = 0;
    }

    /// <summary>
    /// Row of TBLMO2IMEI keyed by SERIAL: an IMEI set of a work order, NEW or RELEASE while free,
    /// APPOINTMENT once bound to a card (Tsn), then USED.
    /// </summary>
    [Serializable]
    [TableMap("TBLMO2IMEI", "SERIAL")]
    public class MO2IMEI : DomainObject
    {
        /// <summary>
        /// Integer key; lookups order by it, and a log row copies it into TSERIAL.
        /// </summary>
        [FieldMap("SERIAL", typeof(int), 10, false)]
        public int Serial = 0;

        [FieldMap("MOCODE", typeof(string), 40, false)]
        public string MoCode;

        /// <summary>
        /// IMEI1 is the field the IMEI lookups match; IMEI2 and MEID are carried but never filtered
        /// on in MOFacade.
        /// </summary>
        [FieldMap("IMEI1", typeof(string), 40, true)]
        public string IMEI1;

        [FieldMap("IMEI2", typeof(string), 40, true)]
        public string IMEI2;

        [FieldMap("MEID", typeof(string), 40, true)]
        public string MEID;

        /// <summary>
        /// NETCODE is the other code MOFacade can look a set up by, either with the card or
        /// together with IMEI1.
        /// </summary>
        [FieldMap("NETCODE", typeof(string), 40, true)]
        public string NetCode;

        /// <summary>
        /// PSN and ID1 to ID5 are extra optional identifiers that MOFacade never filters on.
        /// </summary>
        [FieldMap("PSN", typeof(string), 40, true)]
        public string Psn;

        [FieldMap("ID1", typeof(string), 40, true)]
        public string ID1;

        [FieldMap("ID2", typeof(string), 40, true)]
        public string ID2;

        [FieldMap("ID3", typeof(string), 40, true)]
        public string ID3;

        [FieldMap("ID4", typeof(string), 40, true)]
        public string ID4;

        [FieldMap("ID5", typeof(string), 40, true)]
        public string ID5;

        [FieldMap("SN", typeof(string), 40, true)]
        public string SN;

        /// <summary>
        /// Running card the set is bound to; GetMO2IMEIByMOCodeAndStatusAndTsn pairs it with a
        /// status that must differ from the one given.
        /// </summary>
        [FieldMap("TSN", typeof(string), 40, true)]
        public string Tsn;

        /// <summary>
        /// Status lookups either exclude one value or accept either of two, each compared exactly.
        /// </summary>
        [FieldMap("STATUS", typeof(string), 40, true)]
        public string Status;

        /// <summary>
        /// Free text column, 100 long where the other text columns are 40.
        /// </summary>
        [FieldMap("EATTRIBUTE1", typeof(string), 100, true)]
        public string Eattribute1;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MUser;

        /// <summary>
        /// Unlike the other classes, this one names its maintenance fields MUser, Mdate and Mtime.
        /// </summary>
        [FieldMap("MDATE", typeof(int), 8, true)]
        public int Mdate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int Mtime = 0;
    }

    /// <summary>
    /// Row of TBLMO2IMEILOG: an IMEI set as it was when it was replaced. TSERIAL is the set's SERIAL.
    /// </summary>
    [Serializable]
    [TableMap("TBLMO2IMEILOG", "TSERIAL")]
    public class Mo2IMEIlog : DomainObject
    {
        /// <summary>
        /// Single-column key, so the table holds at most one log row per TSERIAL value.
        /// </summary>
        [FieldMap("TSERIAL", typeof(int), 10, false)]
        public int TSerial = 0;

        [FieldMap("MOCODE", typeof(string), 40, true)]
        public string MoCode;

        [FieldMap("IMEI1", typeof(string), 40, true)]
        public string IMEI1;

        [FieldMap("IMEI2", typeof(string), 40, true)]
        public string IMEI2;

        [FieldMap("MEID", typeof(string), 40, true)]
        public string MEID;

        [FieldMap("NETCODE", typeof(string), 40, true)]
        public string NetCode;

        [FieldMap("PSN", typeof(string), 40, true)]
        public string PSN;

        [FieldMap("ID1", typeof(string), 40, true)]
        public string ID1;

        [FieldMap("ID2", typeof(string), 40, true)]
        public string ID2;

        [FieldMap("ID3", typeof(string), 40, true)]
        public string ID3;

        [FieldMap("ID4", typeof(string), 40, true)]
        public string ID4;

        [FieldMap("ID5", typeof(string), 40, true)]
        public string ID5;

        [FieldMap("SN", typeof(string), 40, true)]
        public string SN;

        [FieldMap("TSN", typeof(string), 40, true)]
        public string TSN;

        [FieldMap("STATUS", typeof(string), 40, true)]
        public string Status;

        [FieldMap("EATTRIBUTE1", typeof(string), 100, true)]
        public string Eattribute1;

        /// <summary>
        /// The log carries both a C-prefixed and an M-prefixed user, date and time triple, each
        /// date and time an integer defaulting to 0.
        /// </summary>
        [FieldMap("CUSER", typeof(string), 40, true)]
        public string CUser;

        [FieldMap("CDATE", typeof(int), 8, true)]
        public int CDate = 0;

        [FieldMap("CTIME", typeof(int), 6, true)]
        public int CTime = 0;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MaintainUser;

        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MaintainDate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MaintainTime = 0;
    }

    /// <summary>
    /// Row of TBLDLLTESTDETAIL: one measurement a station sent for a card.
    /// </summary>
    [Serializable]
    [TableMap("TBLDLLTESTDETAIL", "RCARD")]
    public class DllTestDetail : DomainObject
    {
        /// <summary>
        /// TableMap names RCARD alone as the key, and every other column is flagged optional.
        /// </summary>
        [FieldMap("RCARD", typeof(string), 40, false)]
        public string Rcard;

        [FieldMap("MOCODE", typeof(string), 40, true)]
        public string MOCode;

        [FieldMap("ITEMCODE", typeof(string), 40, true)]
        public string ItemCode;

        [FieldMap("RESCODE", typeof(string), 40, true)]
        public string ResCode;

        [FieldMap("OPCODE", typeof(string), 40, true)]
        public string OPCode;

        [FieldMap("SSCODE", typeof(string), 40, true)]
        public string SSCode;

        [FieldMap("CLASS", typeof(string), 100, true)]
        public string Class;

        [FieldMap("SUBCLASS1", typeof(string), 100, true)]
        public string SubClass1;

        [FieldMap("SUBCLASS2", typeof(string), 100, true)]
        public string SubClass2;

        [FieldMap("SUBCLASS3", typeof(string), 100, true)]
        public string SubClass3;

        /// <summary>
        /// Limits and the measured value are stored as text, so any numeric comparison needs
        /// parsing first.
        /// </summary>
        [FieldMap("MAXVAL", typeof(string), 100, true)]
        public string MaxValue;

        [FieldMap("MINVAL", typeof(string), 100, true)]
        public string MinValue;

        [FieldMap("ACTUALVAL", typeof(string), 100, true)]
        public string ActualValue;

        [FieldMap("VALUE1", typeof(string), 100, true)]
        public string Value1;

        [FieldMap("VALUE2", typeof(string), 100, true)]
        public string Value2;

        [FieldMap("VALUE3", typeof(string), 100, true)]
        public string Value3;

        [FieldMap("TESTRESULT", typeof(string), 40, true)]
        public string TestResult;

        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MaintainDate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MaintainTime = 0;
    }

    /// <summary>
    /// Row of TBLPRINTRECORD: one print of a card's label.
    /// </summary>
    [Serializable]
    [TableMap("TBLPRINTRECORD", "RCARD")]
    public class PrintRecord : DomainObject
    {
        [FieldMap("RCARD", typeof(string), 40, false)]
        public string Rcard;

        [FieldMap("MOCODE", typeof(string), 40, true)]
        public string MoCode;

        [FieldMap("PRINTTYPE", typeof(string), 40, true)]
        public string PrintType;

        [FieldMap("PRINTMODEL", typeof(string), 40, true)]
        public string PrintModel;

        /// <summary>
        /// Count for the print, 0 until set.
        /// </summary>
        [FieldMap("QTY", typeof(int), 10, true)]
        public int Qty = 0;

        [FieldMap("RESCODE", typeof(string), 40, true)]
        public string ResCode;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MaintainUser;

        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MaintainDate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MaintainTime = 0;
    }

    /// <summary>
    /// Row of TBLITEMROUTE2OP: an operation of an item's route, in OPSEQ order. OPControl's
    /// character 1 flags ID translation, character 2 testing.
    /// </summary>
    [Serializable]
    [TableMap("TBLITEMROUTE2OP", "ITEMCODE,ROUTECODE,OPCODE")]
    public class ItemRoute2OP : DomainObject
    {
        [FieldMap("ITEMCODE", typeof(string), 40, false)]
        public string ItemCode;

        [FieldMap("ROUTECODE", typeof(string), 40, false)]
        public string RouteCode;

        [FieldMap("OPCODE", typeof(string), 40, false)]
        public string OPCode;

        /// <summary>
        /// Integer position on the route; GetNextItemRoute2Operation picks the smallest OPSEQ above
        /// a given one, so gaps such as 10, 20, 30 are fine.
        /// </summary>
        [FieldMap("OPSEQ", typeof(int), 10, false)]
        public int OPSeq = 0;

        /// <summary>
        /// Optional, unlike the three key columns and OPSEQ.
        /// </summary>
        [FieldMap("OPCONTROL", typeof(string), 40, true)]
        public string OPControl;
    }
}
