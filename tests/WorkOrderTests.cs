/*
 * Exercises MESHelper's work-order jobs against a database that DbTest's Exec seeds and Query
 * reads back. The constructor gives cards SN1 and SN2 simulation reports on MO1. Each test then
 * adds MAC/BT or IMEI rows and calls the helper in sequence, checking the out values and also the
 * rows left behind: status, card binding and log entries. Steps inside a test depend on earlier
 * ones, because later calls see the rows that earlier calls reserved or released.
 */
using SydaDor.eMES.DLLService;
using Xunit;

namespace DLLService.Tests
{
    /// <summary>
    /// The work-order data jobs of MESHelper: MAC/BT and IMEI assignment, test details, prints.
    /// </summary>
    public class WorkOrderTests : DbTest
    {
        /// <summary>
        /// xUnit creates a new class instance for every Fact, so this helper and the constructor's
        /// inserts are made again for each test.
        /// </summary>
        private readonly MESHelper helper = new MESHelper();

        public WorkOrderTests()
        {
            // SN1 has two reports, sequence 1 on MO0 and sequence 2 on MO1. The tests expect MO1,
            // so the card's highest rcardseq decides its work order.
            Exec("insert into tblsimulationreport (rcard, rcardseq, mocode, itemcode) values ('SN1', 1, 'MO0', 'ITEM1')",
                "insert into tblsimulationreport (rcard, rcardseq, mocode, itemcode) values ('SN1', 2, 'MO1', 'ITEM1')",
                "insert into tblsimulationreport (rcard, rcardseq, mocode, itemcode) values ('SN2', 1, 'MO1', 'ITEM1')");
        }

        private static void AddImeiSets()
        {
            // Four MO1 sets: serial 3 NEW, 2 RELEASE, 1 USED and bound to SNX, and 4 APPOINTMENT
            // and bound to SN2. The tests expect a bare claim to get serial 2 before serial 3, so
            // a released set counts as free.
            Exec("insert into tblmo2imei (serial, mocode, imei1, imei2, netcode, status, sn, tsn) values (3, 'MO1', 'I3', 'I3B', 'N3', 'NEW', '', '')",
                "insert into tblmo2imei (serial, mocode, imei1, imei2, netcode, status, sn, tsn) values (2, 'MO1', 'I2', 'I2B', 'N2', 'RELEASE', '', '')",
                "insert into tblmo2imei (serial, mocode, imei1, imei2, netcode, status, sn, tsn) values (1, 'MO1', 'I1', 'I1B', 'N1', 'USED', 'SNX', 'SNX')",
                "insert into tblmo2imei (serial, mocode, imei1, imei2, netcode, status, sn, tsn) values (4, 'MO1', 'I4', 'I4B', 'N4', 'APPOINTMENT', 'SN2', 'SN2')");
        }

        /// <summary>
        /// Joins IMEI1 and net code with a slash on success, or gives "False:" plus the message on
        /// failure, so each claim is checked with one string assert. The other out values are
        /// dropped.
        /// </summary>
        private string Claim(string sn, string imei, string netCode)
        {
            string imei1, imei2, meid, net, psn, id1, id2, id3, id4, id5, message;
            bool result = helper.GetMEIOrNetCodeRange(sn, imei, netCode, out imei1, out imei2, out meid, out net, out psn,
                out id1, out id2, out id3, out id4, out id5, out message);
            return result ? imei1 + "/" + net : "False:" + message;
        }

        [Fact]
        public void TheWorkOrderComesFromTheCardsLastSimulationReport()
        {
            string mo, message;
            // "sn1" still finds SN1, so the card lookup ignores case.
            Assert.True(helper.GetRcardMOInfo("sn1", out mo, out message));
            Assert.Equal("MO1", mo);
            Assert.False(helper.GetRcardMOInfo("SN9", out mo, out message));
            Assert.Equal("SN_NO_Simulation_Records", message);
        }

        [Fact]
        public void TheMacBtRowBoundToTheSerialElseTheFirstNewOneIsGiven()
        {
            // Serial 2 is inserted first, yet SN1 is expected to get serial 1, so the lowest free
            // serial wins regardless of insert order.
            Exec("insert into tblmo2macbt (serial, mocode, mac, bt, code1, status) values (2, 'MO1', 'MAC2', 'BT2', 'C2', 'NEW')",
                "insert into tblmo2macbt (serial, mocode, mac, bt, code1, status) values (1, 'MO1', 'MAC1', 'BT1', 'C1', 'NEW')");
            string wifi, bt, code1, code2, code3, message;
            Assert.True(helper.GetAddressRangeByMO("SN1", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("MAC1/BT1/C1", wifi + "/" + bt + "/" + code1);
            // Claiming a row binds it to the card, sets it to APPOINTMENT and records DLL as the
            // modifying user.
            Assert.Equal("SN1|APPOINTMENT|DLL", Query("select sn || '|' || status || '|' || muser from tblmo2macbt where serial = 1"));
            // A second call for SN1 gets its bound row back rather than taking serial 2.
            Assert.True(helper.GetAddressRangeByMO("SN1", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("MAC1", wifi);
            Assert.True(helper.GetAddressRangeByMO("SN2", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("MAC2", wifi);
            // SN3 has no simulation report yet, so the call fails before any MAC/BT row is looked
            // at.
            Assert.False(helper.GetAddressRangeByMO("SN3", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("SN2SimulationReport_Not_Exist", message);
            Exec("insert into tblsimulationreport (rcard, rcardseq, mocode, itemcode) values ('SN3', 1, 'MO1', 'ITEM1')");
            // Once SN3 has a report, the call fails on the MAC/BT table because no NEW row is
            // left.
            Assert.False(helper.GetAddressRangeByMO("SN3", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("SN_Has_No_Data_In_MO2MacBT", message);
        }

        [Fact]
        public void SetAddressInfoChecksEachValueThenMarksTheRowUsed()
        {
            Exec("insert into tblmo2macbt (serial, mocode, mac, bt, code1, sn, status) values (1, 'MO1', 'MAC1', 'BT1', 'C1', 'SN1', 'APPOINTMENT')");
            string message;
            // "mac1" matches MAC1, so the values are compared without case; BT9 is the first
            // mismatch reported.
            Assert.False(helper.SetAddressInfo("SN1", "mac1", "BT9", "C1", "", "", out message));
            Assert.Equal("BT_Not_Match", message);
            // A non-empty Code2 fails against a row with no code2, while the empty Code2 in the
            // next call passes.
            Assert.False(helper.SetAddressInfo("SN1", "mac1", "bt1", "C1", "X", "", out message));
            Assert.Equal("Code2_Not_Match", message);
            Assert.True(helper.SetAddressInfo("SN1", "mac1", "bt1", "c1", "", "", out message));
            Assert.Equal("USED", Query("select status from tblmo2macbt"));
            // mdate is set to 1, and it is still 1 after the repeated call on the USED row, so
            // that call does not rewrite mdate.
            Exec("update tblmo2macbt set mdate = 1");
            Assert.True(helper.SetAddressInfo("SN1", "mac1", "bt1", "c1", "", "", out message));
            Assert.Equal("1", Query("select mdate from tblmo2macbt"));
        }

        [Fact]
        public void SetTestDetailStoresOneRowWithTheResourcesOperation()
        {
            // Builds the chain the call resolves: resource RES1 belongs to organisation 1 with
            // sscode SS1, and operation OP1 runs on RES1.
            Exec("insert into tblorg (orgid) values (1)", "insert into tblres (rescode, orgid, sscode) values ('RES1', 1, 'SS1')",
                "insert into tblop2res (opcode, rescode) values ('OP1', 'RES1')");
            string message;
            // Lowercase class, band and resource are stored in upper case. MO1 and ITEM1 come from
            // SN1's latest report. The expected mdate is taken from the database date, so the test
            // does not depend on the local clock.
            Assert.True(helper.SetTestDetail("SN1", "rf", "band1", "", "", "10", "1", "5.5", "", "", "", "PASS", "res1", out message));
            Assert.Equal("SN1|MO1|ITEM1|RES1|OP1|SS1|RF|BAND1|10|1|5.5|PASS|" + Query("select to_char(sysdate, 'YYYYMMDD') from dual"),
                Query("select rcard||'|'||mocode||'|'||itemcode||'|'||rescode||'|'||opcode||'|'||sscode||'|'||class||'|'||subclass1||'|'||maxval||'|'||minval||'|'||actualval||'|'||testresult||'|'||mdate from tbldlltestdetail"));
            Assert.False(helper.SetTestDetail("SN1", "rf", "", "", "", "10", "1", "5.5", "", "", "", "PASS", "RES9", out message));
            Assert.Equal("ResCode_Is_Not_Exists_IN_MES", message);
        }

        [Fact]
        public void WithNoImeiOrNetCodeTheCardsSetElseTheFirstFreeOneIsGiven()
        {
            AddImeiSets();
            // With neither IMEI nor net code given, the released serial 2 is claimed.
            Assert.Equal("I2/N2", Claim("SN1", "", ""));
            // A claim sets the status and writes the card into both sn and tsn.
            Assert.Equal("APPOINTMENT|SN1|SN1", Query("select status || '|' || sn || '|' || tsn from tblmo2imei where serial = 2"));
            Assert.Equal("I2/N2", Claim("SN1", "", ""));
            // Using up serials 2 and 3 leaves no free set, so the new card SN5 is refused.
            Exec("update tblmo2imei set status = 'USED' where serial in (2, 3)",
                "insert into tblsimulationreport (rcard, rcardseq, mocode, itemcode) values ('SN5', 1, 'MO1', 'ITEM1')");
            Assert.Equal("False:SN_Has_No_Data_In_MO2IMEI", Claim("SN5", "", ""));
        }

        [Fact]
        public void ASetIsClaimedByNetCodeByImeiOrByBoth()
        {
            AddImeiSets();
            // The lowercase net code "n3" still matches N3.
            Assert.Equal("I3/N3", Claim("SN1", "", "n3"));
            Assert.Equal("APPOINTMENT|SN1", Query("select status || '|' || tsn from tblmo2imei where serial = 3"));
            Assert.Equal("I3/N3", Claim("SN1", "i3", ""));
            Assert.Equal("I3/N3", Claim("SN1", "I3", "N3"));
            // No set pairs I3 with N2, so asking for both finds nothing.
            Assert.Equal("False:SN_Has_No_Data_In_MO2IMEI", Claim("SN1", "I3", "N2"));
        }

        [Fact]
        public void ClaimingAnotherSetLogsTheOldOneAsReplacedAndReleasesIt()
        {
            AddImeiSets();
            Assert.Equal("I3/N3", Claim("SN1", "I3", ""));
            Assert.Equal("I2/N2", Claim("SN1", "I2", ""));
            // Claiming I2 while holding I3 returns serial 3 to RELEASE and clears its card fields.
            Assert.Equal("RELEASE||", Query("select status || '|' || sn || '|' || tsn from tblmo2imei where serial = 3"));
            Assert.Equal("APPOINTMENT|SN1", Query("select status || '|' || tsn from tblmo2imei where serial = 2"));
            // The old set is logged under tserial 3 with status REPLACE, the card, and DLL as its
            // creating user.
            Assert.Equal("3|I3|SN1|SN1|REPLACE|DLL", Query("select tserial||'|'||imei1||'|'||sn||'|'||tsn||'|'||status||'|'||cuser from tblmo2imeilog"));
        }

        [Fact]
        public void ASetBoundToAnotherCardIsRefused()
        {
            AddImeiSets();
            // I4 is bound to SN2 and N1 to SNX. A match on the IMEI alone, the net code alone, or
            // both gives three different messages.
            Assert.Equal("False:IMEI_Has_Been_Used", Claim("SN1", "I4", ""));
            Assert.Equal("False:NetCode_Has_Been_Used", Claim("SN1", "", "N1"));
            Assert.Equal("False:SN_Has_Been_Used", Claim("SN1", "I4", "N4"));
            // The owning card SN2 may claim its own set.
            Assert.Equal("I4/N4", Claim("SN2", "I4", ""));
        }

        [Fact]
        public void SetImeiInfoMarksTheCardsSetUsedAndAllInfoShowsItOnlyThen()
        {
            AddImeiSets();
            Exec("insert into tblmo2macbt (serial, mocode, mac, bt, sn, status) values (1, 'MO1', 'MAC1', 'BT1', 'SN2', 'APPOINTMENT')");
            string wifi, bt, c1, c2, c3, imei1, imei2, meid, net, psn, id1, id2, id3, id4, id5, message;
            Assert.True(helper.GetMobileAllInfo("SN2", out wifi, out bt, out c1, out c2, out c3, out imei1, out imei2, out meid,
                out net, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            // Both SN2 rows are only reserved, so the call succeeds but returns empty MAC, IMEI
            // and net code.
            Assert.Equal("//", wifi + "/" + imei1 + "/" + net);

            // I3 is not SN2's set.
            Assert.False(helper.SetIMEIInfo("SN2", "I3", out message));
            Assert.Equal("SN_Has_No_Data_In_MO2IMEI", message);
            // "i4" matches I4 without case and marks serial 4 USED.
            Assert.True(helper.SetIMEIInfo("SN2", "i4", out message));
            Assert.Equal("USED", Query("select status from tblmo2imei where serial = 4"));
            Exec("update tblmo2macbt set status = 'USED'");
            Assert.True(helper.GetMobileAllInfo("SN2", out wifi, out bt, out c1, out c2, out c3, out imei1, out imei2, out meid,
                out net, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            // With both rows USED, their values are now returned.
            Assert.Equal("MAC1/BT1/I4/I4B/N4", wifi + "/" + bt + "/" + imei1 + "/" + imei2 + "/" + net);
        }

        [Fact]
        public void SetPrintRecordStoresOnePsnPrint()
        {
            string message;
            // The expected row holds the card, its work order, PRINTPSN, NORMAL and quantity 1,
            // with DLL and the passed code upper-cased.
            Assert.True(helper.SetPrintRecord("SN1", "op1", out message));
            Assert.Equal("SN1|MO1|PRINTPSN|NORMAL|1|DLL|OP1", Query("select rcard||'|'||mocode||'|'||printtype||'|'||printmodel||'|'||qty||'|'||rescode||'|'||muser from tblprintrecord"));
        }
    }
}
