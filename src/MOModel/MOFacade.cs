/*
 * Reads and writes work-order identifier sets, route operations and station records through the
 * injected data provider. Lookups go through a FacadeHelper, either with a fixed where clause or
 * through GetFirst, which builds the clause from column-value pairs and drops pairs with empty
 * values; updates and inserts go straight to the provider. ItemFacade reads an item route's
 * operations and finds the next one by OPSEQ.
 */
using System;
using System.Collections;
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Domain.MOModel;

namespace SydaDor.eMES.MOModel
{
    /// <summary>
    /// The work order's MAC/BT and IMEI sets, test details and print records. In the lookups an
    /// empty string argument is not a filter.
    /// </summary>
    public class MOFacade
    {
        private readonly IDomainDataProvider _domainDataProvider;
        private readonly FacadeHelper _helper;

        public MOFacade(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
            _helper = new FacadeHelper(domainDataProvider);
        }

        /// <summary>
        /// The first row by SERIAL whose columns equal the given values, skipping empty values.
        /// </summary>
        private object GetFirst(Type type, params string[] columnsAndValues)
        {
            // conditions and values grow in step, so each placeholder binds, in order, to the
            // value at the same position.
            ArrayList conditions = new ArrayList();
            ArrayList values = new ArrayList();
            // Arguments come as column, value pairs; an odd count would read past the end at i +
            // 1.
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(columnsAndValues[i + 1]))
                {
                    // The column name doubles as its placeholder name, so MOCODE gives MOCODE =
                    // :MOCODE.
                    conditions.Add(columnsAndValues[i] + " = :" + columnsAndValues[i]);
                    values.Add(columnsAndValues[i + 1]);
                }
            }
            // The constant condition keeps the where clause valid when every value is empty, which
            // then matches every row of the table; with only moCode "M1" the clause is "MOCODE =
            // :MOCODE and 1 = 1 order by serial" with values ["M1"].
            conditions.Add("1 = 1");
            return _helper.GetObject(type, string.Join(" and ", (string[])conditions.ToArray(typeof(string))) + " order by serial", values.ToArray());
        }

        public object GetMO2MacBT(string sn, string moCode, string mac)
        {
            return GetFirst(typeof(MO2MacBT), "SN", sn, "MOCODE", moCode, "MAC", mac);
        }

        public object GetMO2MacBTByMOCodeAndStatus(string moCode, string status)
        {
            return GetFirst(typeof(MO2MacBT), "MOCODE", moCode, "STATUS", status);
        }

        /// <summary>
        /// The row bound to the serial.
        /// </summary>
        public object GetMO2MacBTBySerial(string sn)
        {
            return GetFirst(typeof(MO2MacBT), "SN", sn);
        }

        public void UpdateMO2MacBT(MO2MacBT mo2MacBT)
        {
            // The update goes to the provider directly, with no lookup of its own.
            _domainDataProvider.Update(mo2MacBT);
        }

        /// <summary>
        /// The set bound to the card whose status is not the one given.
        /// </summary>
        public object GetMO2IMEIByMOCodeAndStatusAndTsn(string moCode, string tsn, string status)
        {
            // Every argument is bound as given, so here an empty string is compared literally
            // rather than skipped.
            return _helper.GetObject(typeof(MO2IMEI), "mocode = :mocode and tsn = :tsn and status <> :status order by serial", moCode, tsn, status);
        }

        /// <summary>
        /// The first set by SERIAL in either status.
        /// </summary>
        public object GetMO2IMEIByMOCodeAndStatus(string moCode, string status1, string status2)
        {
            // Status text matches either value exactly; passing the same value twice narrows it to
            // one status.
            return _helper.GetObject(typeof(MO2IMEI), "mocode = :mocode and status in (:status1, :status2) order by serial", moCode, status1, status2);
        }

        public object GetMO2IMEI(string moCode, string tsn, string imei)
        {
            return GetFirst(typeof(MO2IMEI), "MOCODE", moCode, "TSN", tsn, "IMEI1", imei);
        }

        public object GetMO2IMEIByNetCode(string moCode, string tsn, string netCode)
        {
            return GetFirst(typeof(MO2IMEI), "MOCODE", moCode, "TSN", tsn, "NETCODE", netCode);
        }

        public object GetMO2IMEIByMOCodeAndIMEIAndNetCode(string moCode, string imei, string netCode)
        {
            return GetFirst(typeof(MO2IMEI), "MOCODE", moCode, "IMEI1", imei, "NETCODE", netCode);
        }

        public object GetIMEIByMoCodeAndTSN(string moCode, string tsn)
        {
            return GetFirst(typeof(MO2IMEI), "MOCODE", moCode, "TSN", tsn);
        }

        public void UpdateMO2IMEI(MO2IMEI mo2IMEI)
        {
            _domainDataProvider.Update(mo2IMEI);
        }

        public void AddMO2IMEILog(Mo2IMEIlog mo2IMEIlog)
        {
            // Inserts rather than updates, so each call adds a row to the log.
            _domainDataProvider.Insert(mo2IMEIlog);
        }

        public void AddDllTestDetail(DllTestDetail dllTestDetail)
        {
            _domainDataProvider.Insert(dllTestDetail);
        }

        public void AddPrintRecord(PrintRecord printRecord)
        {
            _domainDataProvider.Insert(printRecord);
        }
    }

    public class ItemFacade
    {
        private readonly FacadeHelper _helper;

        public ItemFacade(IDomainDataProvider domainDataProvider)
        {
            _helper = new FacadeHelper(domainDataProvider);
        }

        public object GetItemRoute2Operation(string itemCode, string routeCode, string opCode)
        {
            // All three key columns are given, so at most one row can match.
            return _helper.GetObject(typeof(ItemRoute2OP), "itemcode = :itemcode and routecode = :routecode and opcode = :opcode",
                itemCode, routeCode, opCode);
        }

        /// <summary>
        /// The operation after the sequence on the route, or null at its end.
        /// </summary>
        public object GetNextItemRoute2Operation(string itemCode, string routeCode, int opSeq)
        {
            // The strict greater-than with ascending order puts the nearest later operation first:
            // with OPSEQ 10, 20, 30 and opSeq 20 the result is the row at 30.
            return _helper.GetObject(typeof(ItemRoute2OP), "itemcode = :itemcode and routecode = :routecode and opseq > :opseq order by opseq",
                itemCode, routeCode, opSeq);
        }
    }
}
