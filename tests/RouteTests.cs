/*
 * Seeds card SN1 of MO1, item ITEM1 and model MODEL1, at the start of route R1 with OP10 next. The
 * seed also holds its IMEI mapping, the fixed error-code parameter E01, and error codes E01 in
 * ECG1 and E02 in ECG2, with only ECG1 linked to the model. Route adds the three route steps with
 * one opcontrol string, so each test chooses how the steps behave. CheckRoute, Post and Card turn
 * results into strings for single comparisons. Tests drive route checks and OK or NG posts, then
 * read the card's tblsimulation row, report rows, repair records and transfer rows.
 */
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.DataCollect;
using SydaDor.eMES.DataCollect.Action;
using SydaDor.eMES.DLLService;
using Xunit;

namespace DLLService.Tests
{
    /// <summary>
    /// Route check and result post: MESHelper.CheckRoutePassed and SetMobileData, BELVILIN.CheckCPUID
    /// and SaveDataByCPUID. Card SN1 of MO1 is loaded on route R1 (OP10, OP20, OP30 at RES10..RES30).
    /// </summary>
    public class RouteTests : DbTest
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so this helper is shared only by the
        /// calls within one test.
        /// </summary>
        private readonly MESHelper helper = new MESHelper();

        public RouteTests()
        {
            Exec("insert into tblorg (orgid) values (7)",
                "insert into tblsimulation (rcard, rcardseq, mocode, itemcode, modelcode, routecode, opcode, productstatus, nextroutecode, nextopcode) values ('SN1', 1, 'MO1', 'ITEM1', 'MODEL1', 'R1', '', 'GOOD', 'R1', 'OP10')",
                "insert into tblsimulationreport (rcard, rcardseq, mocode, itemcode) values ('SN1', 1, 'MO1', 'ITEM1')",
                "insert into tblmo2imei (serial, mocode, imei1, sn, tsn, status) values (1, 'MO1', 'IMEI-1', 'SN1', 'SN1', 'APPOINTMENT')",
                "insert into tblsysparam (paramgroupcode, paramcode, paramalias) values ('DLL', 'FIXEDERRORCODE', 'E01')",
                "insert into tblec (ecode) values ('E01')", "insert into tblec (ecode) values ('E02')",
                "insert into tblecg2ec (ecgcode, ecode) values ('ECG1', 'E01')", "insert into tblecg2ec (ecgcode, ecode) values ('ECG2', 'E02')",
                "insert into tblmodel2ecg (modelcode, ecgcode) values ('MODEL1', 'ECG1')");
            // The loop also makes RES40, bound to OP40; Route never adds OP40, so RES40 is a known
            // resource outside the route.
            for (int i = 1; i <= 4; i++)
            {
                Exec(string.Format("insert into tblres (rescode, orgid) values ('RES{0}0', 7)", i),
                    string.Format("insert into tblop2res (opcode, rescode) values ('OP{0}0', 'RES{0}0')", i));
            }
        }

        private static void Route(string opControl)
        {
            for (int i = 1; i <= 3; i++)
            {
                // opseq equals the step number, 1 to 3, and every step gets the same opcontrol
                // string.
                Exec(string.Format("insert into tblitemroute2op (itemcode, routecode, opcode, opseq, opcontrol) values ('ITEM1', 'R1', 'OP{0}0', {0}, '{1}')", i, opControl));
            }
        }

        private string CheckRoute(string resource)
        {
            string message;
            return helper.CheckRoutePassed("SN1", resource, out message) + ":" + message;
        }

        private string Post(string resource, string result, string errorCode)
        {
            string message;
            return helper.SetMobileData("SN1", resource, "op1", result, errorCode, out message) + ":" + message;
        }

        private static string Card()
        {
            // An empty next operation shows as two bars in a row, as after the last step.
            return Query("select opcode || '|' || productstatus || '|' || nextopcode || '|' || rescode || '|' || muser || '|' || orgid from tblsimulation");
        }

        [Fact]
        public void ACardMayBeCollectedAtItsNextOperationOnly()
        {
            Route("");
            // With nothing posted, only RES10 of OP10 may collect. RES20 is on the route but not
            // next, RES40 is known but off the route, and RES90 does not exist.
            Assert.Equal("True:", CheckRoute("RES10"));
            Assert.Equal("False:CS_Operation_Not_Next_Operation", CheckRoute("RES20"));
            Assert.Equal("False:CS_Operation_Not_In_Route", CheckRoute("RES40"));
            Assert.Equal("False:ResCode_Is_Not_Exists_IN_MES", CheckRoute("RES90"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("010")]
        [InlineData("001")]
        [InlineData("011")]
        public void OkMovesTheCardOnAndTheSameOkAgainIsARepeatCollect(string opControl)
        {
            Route(opControl);
            Assert.Equal("True:", Post("RES10", "ok", ""));
            // OK keeps OP10 as the current operation and sets OP20 as next; muser is stored
            // upper-cased from op1, and orgid 7 comes from RES10's organisation.
            Assert.Equal("OP10|GOOD|OP20|RES10|OP1|7", Card());
            // A report row with rcardseq 2 follows the seeded one.
            Assert.Equal("2|OP10|GOOD", Query("select rcardseq || '|' || opcode || '|' || productstatus from (select * from tblsimulationreport order by rcardseq desc) where rownum = 1"));
            // Only a third flag of 1, as in 001 and 011, is expected to write a transfer row from
            // IMEI-1 to SN1.
            Assert.Equal(opControl.Length == 3 && opControl[2] == '1' ? "SN1" : "", Query("select tcard from tblonwipcardtransfer where rcard = 'IMEI-1'"));
            // Only the start of the post's message is fixed here, while the route check must
            // return exactly the key.
            Assert.StartsWith("False:CS_RepeatCollect_OnOneOP", Post("RES10", "OK", ""));
            Assert.Equal("False:CS_RepeatCollect_OnOneOP", CheckRoute("RES10"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("010")]
        [InlineData("001")]
        [InlineData("011")]
        public void NgKeepsTheCardAtTheOperationWithARepairRecordOfTheFixedCode(string opControl)
        {
            Route(opControl);
            // The station's free text goes to tsmemo rather than being read as a code; the repair
            // record gets the fixed code E01, in group ECG1.
            Assert.Equal("True:", Post("RES10", "NG", "station-text"));
            Assert.Equal("OP10|NG|OP10|RES10|OP1|7", Card());
            Assert.Equal("tsstatus_new|station-text|OP10|ECG1|E01", Query("select t.tsstatus || '|' || t.tsmemo || '|' || t.opcode || '|' || e.ecgcode || '|' || e.ecode from tblts t, tbltserrorcode e where t.tsid = e.tsid"));
            // After NG the card stays at OP10, so the same resource passes again and a later OK
            // moves the card on to OP20.
            Assert.Equal("True:", CheckRoute("RES10"));
            Assert.Equal("True:", Post("RES10", "OK", ""));
            Assert.Equal("OP10|GOOD|OP20", Query("select opcode || '|' || productstatus || '|' || nextopcode from tblsimulation"));
        }

        [Fact]
        public void AnOperationWithNeitherFlagTakesNoResult()
        {
            // opcontrol 000 is refused, while the empty string, 010, 001 and 011 are accepted in
            // the other tests.
            Route("000");
            Assert.Equal("False:OPCode_Not_Equals_IDTranslate_Or_Testing", Post("RES10", "OK", ""));
        }

        [Fact]
        public void AfterTheLastOperationTheCardHasNoNextOperation()
        {
            Route("");
            Assert.Equal("True:", Post("RES10", "OK", ""));
            Assert.Equal("True:", Post("RES20", "OK", ""));
            Assert.Equal("True:", Post("RES30", "OK", ""));
            // After OP30 the next operation is empty, so no resource passes the route check, not
            // even RES10 of the first step.
            Assert.Equal("OP30|GOOD||RES30|OP1|7", Card());
            Assert.Equal("False:CS_Operation_Not_Next_Operation", CheckRoute("RES10"));
        }

        [Fact]
        public void NgNeedsTheFixedErrorCodeParameter()
        {
            Route("");
            Exec("delete from tblsysparam");
            // Without the parameter even the valid code E01 is refused; an empty error text and a
            // result other than OK or NG each have their own key.
            Assert.Equal("False:ParamterGroup[DLL]_ParamterCode[FIXEDERRORCODE]_Not_Exist_FixedErrorCode", Post("RES10", "NG", "E01"));
            Assert.Equal("False:ErrCode_Is_Empty", Post("RES10", "NG", ""));
            Assert.Equal("False:Result_Not_Equals_OK_Or_NG", Post("RES10", "PASS", ""));
        }

        [Theory]
        [InlineData("")]
        [InlineData("011")]
        public void TheStationsOwnErrorCodesAndMemoGoOnTheRepairRecord(string opControl)
        {
            Route(opControl);
            string message;
            // In this overload the fifth argument holds the error codes and the sixth the memo.
            // E09 is unknown, and E02 exists but its group ECG2 is not yet linked to MODEL1.
            Assert.False(helper.SetMobileData("SN1", "RES10", "op1", "NG", "E09", "memo", out message));
            Assert.Equal("ErrCode_Is_Not_Exists_IN_MES", message);
            Assert.False(helper.SetMobileData("SN1", "RES10", "op1", "NG", "E01,E02", "memo", out message));
            Assert.Equal("ErrorCodeGroup_Is_Not_Exist_IN_MES", message);
            Exec("insert into tblmodel2ecg (modelcode, ecgcode) values ('MODEL1', 'ECG2')");
            // Codes are upper-cased and de-duplicated: e01,E02,e01 gives one row for E01 in ECG1
            // and one for E02 in ECG2, and the memo goes to tsmemo.
            Assert.True(helper.SetMobileData("SN1", "RES10", "op1", "NG", "e01,E02,e01", "bad RF", out message));
            Assert.Equal("bad RF|ECG1:E01|ECG2:E02", Query("select tsmemo from tblts") + "|" + Query("select ecgcode || ':' || ecode from tbltserrorcode order by ecode"));
            // An OK after that NG moves the card on to OP20.
            Assert.True(helper.SetMobileData("SN1", "RES10", "op1", "OK", "", "", out message));
            Assert.Equal("OP10|GOOD|OP20|RES10|OP1|7", Card());
        }

        [Fact]
        public void AnImeiTranslatedFromAnotherCardIsRefused()
        {
            Route("011");
            // A transfer row tying IMEI-1 to another card makes the post fail; the CONVERT action
            // is then run directly to get its own key for the same state.
            Exec("insert into tblonwipcardtransfer (rcard, mocode, tcard) values ('IMEI-1', 'MO1', 'OTHER')");
            Assert.Equal("False:IMEI_And_TSN_Relationship_Does_Not_Exist", Post("RES10", "OK", ""));
            // ProductInfo for SN1 is the first element of the first data message that GetIDInfo
            // returns.
            ProductInfo productInfo = (ProductInfo)((object[])new ActionOnLineHelper(Provider()).GetIDInfo("SN1").GetData().Values)[0];
            UserControl.Messages messages = new ActionFactory(Provider()).CreateAction("CONVERT").Execute(new ConvertCardActionEventArgs(
                "CONVERT", "SN1", "SN1", "OP1", "RES10", productInfo, "IMEI-1", "idmergetype_idmerge", true, 1, true));
            // The action's key carries a leading $, which the post's key lacks.
            Assert.Equal("$CS_ID_Has_Been_Translated_From_Other_Card", messages.Objects(0).Body);
        }

        [Fact]
        public void WithUndoNgAnNgCardWithANewRepairRecordPassesAtItsOwnResource()
        {
            Route("011");
            // The card is set NG at OP20 with OP30 next, and it has an unconfirmed repair record.
            Exec("update tblsimulation set opcode = 'OP20', productstatus = 'NG', nextopcode = 'OP30'",
                "insert into tblts (tsid, rcard, rcardseq, tsstatus) values ('T1', 'SN1', 1, 'tsstatus_new')",
                "insert into tblsysparam (paramgroupcode, paramcode, paramalias) values ('APPSETTINGS', 'UNDONG', '0')");
            // With UNDONG 0 the card is refused at RES20. With 1 it passes while its repair record
            // is tsstatus_new, and it is refused again once the record is confirmed.
            Assert.Equal("False:CS_Operation_Not_Next_Operation", CheckRoute("RES20"));
            Exec("update tblsysparam set paramalias = '1' where paramcode = 'UNDONG'");
            Assert.Equal("True:", CheckRoute("RES20"));
            Exec("update tblts set tsstatus = 'tsstatus_confirm'");
            Assert.Equal("False:CS_Operation_Not_Next_Operation", CheckRoute("RES20"));
        }

        [Fact]
        public void CheckCpuidChecksTheRouteOfTheNewestSerialOfTheCpuid()
        {
            Route("");
            // Two serials share CPU1; SN1 has the later mdate, so the check follows SN1, which is
            // the card seeded on the route.
            Exec("insert into tblqcn (sn, filename, mdate, mtime) values ('SN0', 'CPU1', 20240101, 1)",
                "insert into tblqcn (sn, filename, mdate, mtime) values ('SN1', 'CPU1', 20240102, 1)");
            // The resource comes from the ini, so rewriting it to RES20 changes the outcome
            // without touching the card.
            WriteIni("OP1", "PWD1", "RES10");
            string imagePath, message;
            Assert.True(new BELVILIN().CheckCPUID("CPU1", out imagePath, out message));
            Assert.Equal("IMG01", imagePath);
            // The CPUID is trimmed and matched regardless of case.
            Assert.True(new BELVILIN().CheckCPUID(" cpu1 ", out imagePath, out message));
            WriteIni("OP1", "PWD1", "RES20");
            Assert.False(new BELVILIN().CheckCPUID("CPU1", out imagePath, out message));
            Assert.Equal("CS_Operation_Not_Next_Operation", message);
            // An unknown CPUID fails before any route check, since it finds no serial.
            Assert.False(new BELVILIN().CheckCPUID("CPU9", out imagePath, out message));
            Assert.Equal("SN is null", message);
        }

        [Fact]
        public void SaveDataByCpuidPostsOkOrNgForTheSerialOfTheCpuid()
        {
            Route("");
            Exec("insert into tblqcn (sn, filename, mdate, mtime) values ('SN1', 'CPU1', 20240102, 1)");
            WriteIni("OP1", "PWD1", "RES10");
            string message;
            // false posts NG: the repair record gets NG as its memo and the fixed code E01. true
            // then posts OK and moves the card on.
            Assert.True(new BELVILIN().SaveDataByCPUID("CPU1", false, out message));
            Assert.Equal("OP10|NG|OP10|RES10|OP1|7", Card());
            Assert.Equal("NG|E01", Query("select tsmemo from tblts") + "|" + Query("select ecode from tbltserrorcode"));
            Assert.True(new BELVILIN().SaveDataByCPUID(" cpu1 ", true, out message));
            Assert.Equal("OP10|GOOD|OP20|RES10|OP1|7", Card());
        }
    }
}
