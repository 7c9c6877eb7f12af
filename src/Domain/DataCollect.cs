/*
 * Maps three tables to serializable domain objects through attributes: TableMap names the table
 * and its key columns, and each FieldMap gives a field's column, CLR type, length and a flag that
 * is false on every key column. Simulation holds one current row per card and SimulationReport one
 * row per card and sequence, so a card's history is its reports ordered by RCARDSEQ.
 * OnWIPCardTransfer links a card's new id to the one it replaced within a work order.
 */
using System;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.Domain.DataCollect
{
    /// <summary>
    /// Row of TBLSIMULATION keyed by RCARD: the card's current state on its route. OPCode is the
    /// operation it was last collected at, NextOPCode the one it must pass next (empty at the end).
    /// </summary>
    [Serializable]
    [TableMap("TBLSIMULATION", "RCARD")]
    public class Simulation : DomainObject
    {
        [FieldMap("RCARD", typeof(string), 40, false)]
        public string RunningCard;

        /// <summary>
        /// Numeric fields start at 0, so an unsaved row carries 0 rather than a missing value.
        /// </summary>
        [FieldMap("RCARDSEQ", typeof(decimal), 10, false)]
        public decimal RunningCardSequence = 0;

        [FieldMap("MOCODE", typeof(string), 40, false)]
        public string MOCode;

        [FieldMap("ITEMCODE", typeof(string), 40, false)]
        public string ItemCode;

        [FieldMap("MODELCODE", typeof(string), 40, true)]
        public string ModelCode;

        [FieldMap("ROUTECODE", typeof(string), 40, false)]
        public string RouteCode;

        [FieldMap("OPCODE", typeof(string), 40, true)]
        public string OPCode;

        [FieldMap("PRODUCTSTATUS", typeof(string), 40, true)]
        public string ProductStatus;

        [FieldMap("NEXTROUTECODE", typeof(string), 40, true)]
        public string NextRouteCode;

        [FieldMap("NEXTOPCODE", typeof(string), 40, true)]
        public string NextOPCode;

        [FieldMap("RESCODE", typeof(string), 40, true)]
        public string ResourceCode;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MaintainUser;

        /// <summary>
        /// Maintenance date and time sit in two integer columns, of length 8 and 6, not in one
        /// timestamp.
        /// </summary>
        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MaintainDate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MaintainTime = 0;

        [FieldMap("ORGID", typeof(int), 8, true)]
        public int OrganizationID = 0;
    }

    /// <summary>
    /// Row of TBLSIMULATIONREPORT keyed by RCARD and RCARDSEQ: the card's state after each collect.
    /// </summary>
    [Serializable]
    [TableMap("TBLSIMULATIONREPORT", "RCARD,RCARDSEQ")]
    public class SimulationReport : DomainObject
    {
        [FieldMap("RCARD", typeof(string), 40, false)]
        public string RunningCard;

        /// <summary>
        /// Second key part beside RCARD: each collect adds a row with its own sequence, and
        /// GetLastSimulationReport takes the highest.
        /// </summary>
        [FieldMap("RCARDSEQ", typeof(decimal), 10, false)]
        public decimal RunningCardSequence = 0;

        [FieldMap("MOCODE", typeof(string), 40, false)]
        public string MOCode;

        [FieldMap("ITEMCODE", typeof(string), 40, false)]
        public string ItemCode;

        [FieldMap("OPCODE", typeof(string), 40, true)]
        public string OPCode;

        [FieldMap("PRODUCTSTATUS", typeof(string), 40, true)]
        public string ProductStatus;

        [FieldMap("RESCODE", typeof(string), 40, true)]
        public string ResourceCode;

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
    /// Row of TBLONWIPCARDTRANSFER keyed by RCARD and MOCODE: the new id (RCARD) a card
    /// (TranslateCard) was translated to.
    /// </summary>
    [Serializable]
    [TableMap("TBLONWIPCARDTRANSFER", "RCARD,MOCODE")]
    public class OnWIPCardTransfer : DomainObject
    {
        [FieldMap("RCARD", typeof(string), 40, false)]
        public string RunningCard;

        /// <summary>
        /// The key pairs the new card with the work order, so one card id may hold a transfer row
        /// in each of several work orders.
        /// </summary>
        [FieldMap("MOCODE", typeof(string), 40, false)]
        public string MOCode;

        /// <summary>
        /// TCARD is the card before translation; a lookup by RCARD gives the new id, and this field
        /// gives the earlier one.
        /// </summary>
        [FieldMap("TCARD", typeof(string), 40, false)]
        public string TranslateCard;

        /// <summary>
        /// Unlike the key columns, TCARDSEQ is flagged true and defaults to 0 when left unset.
        /// </summary>
        [FieldMap("TCARDSEQ", typeof(decimal), 10, true)]
        public decimal TranslateCardSequence = 0;

        [FieldMap("MERGETYPE", typeof(string), 40, true)]
        public string IDMergeType;

        [FieldMap("MUSER", typeof(string), 40, true)]
        public string MaintainUser;

        [FieldMap("MDATE", typeof(int), 8, true)]
        public int MaintainDate = 0;

        [FieldMap("MTIME", typeof(int), 6, true)]
        public int MaintainTime = 0;
    }
}
