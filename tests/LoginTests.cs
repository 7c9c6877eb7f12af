/*
 * Seeds two users with the same password, plus RES1 and RES2 under one organisation. OP1 is in
 * group TESTERS, which holds RES1; LONER is in no group. Check joins the flag and the out message
 * as "True:" or "False:key", so one string comparison covers both. The cases walk the refusals one
 * at a time: empty fields, unknown user, wrong password, no group, unknown resource, and a
 * resource held by none of the user's groups.
 */
using SydaDor.eMES.DLLService;
using Xunit;

namespace DLLService.Tests
{
    /// <summary>
    /// Operator and station login: MESHelper.CheckUserAndResourcePassed and BELVILIN.InitCheck.
    /// </summary>
    public class LoginTests : DbTest
    {
        public LoginTests()
        {
            Exec("insert into tbluser (usercode, username, userpwd) values ('OP1', 'Operator 1', 'PWD1')",
                "insert into tbluser (usercode, username, userpwd) values ('LONER', 'No group', 'PWD1')",
                "insert into tblusergroup2user (usergroupcode, usercode) values ('TESTERS', 'OP1')",
                "insert into tblusergroup2res (usergroupcode, rescode) values ('TESTERS', 'RES1')",
                "insert into tblorg (orgid, orgdesc) values (1, 'Plant')",
                "insert into tblres (rescode, orgid, sscode) values ('RES1', 1, 'SS1')",
                "insert into tblres (rescode, orgid, sscode) values ('RES2', 1, 'SS1')");
        }

        private static string Check(string user, string resource, string password)
        {
            string message;
            bool passed = new MESHelper().CheckUserAndResourcePassed(user, resource, password, out message);
            return passed + ":" + message;
        }

        [Fact]
        public void AUserWithTheRightPasswordInAGroupHoldingTheResourcePasses()
        {
            // Padded, lower-case inputs pass against rows stored as OP1, RES1 and PWD1.
            Assert.Equal("True:", Check(" op1 ", "res1", "pwd1"));
        }

        [Fact]
        public void AMissingOrUnknownUserIsRefused()
        {
            // A user code of a single space is refused as empty.
            Assert.Equal("False:UserCode_Is_Empty", Check(" ", "RES1", "PWD1"));
            Assert.Equal("False:ResCode_Is_Empty", Check("OP1", "", "PWD1"));
            Assert.Equal("False:PassWord_Is_Empty", Check("OP1", "RES1", ""));
            Assert.Equal("False:UserCode_Is_Not_Exist", Check("NOBODY", "RES1", "PWD1"));
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            Assert.Equal("False:Password_Not_Match_UserCode", Check("OP1", "RES1", "PWD2"));
        }

        [Fact]
        public void AUserInNoGroupIsRefused()
        {
            // LONER's password is right, so only the missing tblusergroup2user row refuses it.
            Assert.Equal("False:User_Not_Belong_To_Any_User_Group", Check("LONER", "RES1", "PWD1"));
        }

        [Fact]
        public void AnUnknownResourceIsRefused()
        {
            // RES9 has no tblres row, while OP1 itself passes every user check.
            Assert.Equal("False:ResCode_Is_Not_Exist", Check("OP1", "RES9", "PWD1"));
        }

        [Fact]
        public void AResourceNoneOfTheUsersGroupsHoldsIsRefused()
        {
            // RES2 exists, but tblusergroup2res links TESTERS only to RES1.
            Assert.Equal("False:UserCode_Has_No_Right_To_Logon_This_ResCode", Check("OP1", "RES2", "PWD1"));
        }

        [Fact]
        public void InitCheckLogsInWithTheIniValuesAndRefusesAMissingOne()
        {
            string message;
            // InitCheck takes login, password and resource from the ini, so rewriting the file
            // changes the next result.
            WriteIni("OP1", "PWD1", "RES1");
            Assert.True(new BELVILIN().InitCheck(out message));
            WriteIni("OP1", "PWD2", "RES1");
            Assert.False(new BELVILIN().InitCheck(out message));
            Assert.Equal("Password_Not_Match_UserCode", message);
            // A pwd of one space counts as missing, and InitCheck answers with its own ini message
            // instead of the PassWord_Is_Empty key.
            LocalService.WriteIni("UInfo", "pwd", " ", LocalService.LOCAL_ULP_CONFIG_PATH + @"\" + LocalService.LOCAL_ULP_CONFIG_NAME);
            Assert.False(new BELVILIN().InitCheck(out message));
            Assert.Equal("Please Check U_Conf.ini Info!", message);
        }
    }
}
