/*
 * Runs the same assertions against BELVILIN and LCMESHelper: Station creates either one, and the
 * calls on it bind by name at run time. Demo codes are checked by their effect on tblsimlock and
 * tblvendor. The serial-to-file-name jobs are checked by the tblqcn rows and by lookups through
 * tblmo2imei and tblonwipitem. The clock jobs are bracketed between two readings of the database
 * clock. The last test calls LocalService's ini read and write directly.
 */
using System;
using System.Globalization;
using SydaDor.eMES.DLLService;
using Xunit;

namespace DLLService.Tests
{
    /// <summary>
    /// The demo, serial-to-file-name and clock jobs, alike in BELVILIN and LCMESHelper, and the ini jobs.
    /// </summary>
    public class RecordJobsTests : DbTest
    {
        private static dynamic Station(string name)
        {
            // The cast to object gives the conditional one type, and the dynamic return resolves
            // GetDemoInfo and the other calls on the real class.
            return name == "BELVILIN" ? new BELVILIN() : (object)new LCMESHelper();
        }

        [Theory]
        [InlineData("BELVILIN")]
        [InlineData("LCMESHelper")]
        public void DemoCode1InsertsTheSimLockRowOnceAndReportsTheDuplicate(string name)
        {
            string message;
            Assert.True(Station(name).GetDemoInfo("1", out message));
            // The second query reads muser from every row, so the joined string also proves that
            // code 1 wrote exactly one row.
            Assert.Equal("test_mcc|test_user", Query("select mcc from tblsimlock where imei = 'test_ime_2'") + "|" + Query("select muser from tblsimlock"));
            Assert.False(Station(name).GetDemoInfo("1", out message));
            // The second run hits the same row again, returns false and carries the database's
            // duplicate error text in the message.
            Assert.Contains("Duplicate", message);
        }

        [Theory]
        [InlineData("BELVILIN")]
        [InlineData("LCMESHelper")]
        public void DemoCode3DeletesTheSimLockRowOfDemoVendor1(string name)
        {
            Exec("insert into tblvendor (vendorcode, imei) values ('DemoVendor1', 'IMEI-A')",
                "insert into tblsimlock (imei) values ('IMEI-A')", "insert into tblsimlock (imei) values ('IMEI-B')");
            string message;
            // Code 2 leaves both rows; code 3 removes only the row whose imei tblvendor holds for
            // DemoVendor1.
            Assert.True(Station(name).GetDemoInfo("2", out message));
            Assert.Equal("IMEI-A|IMEI-B", Query("select imei from tblsimlock order by imei"));
            Assert.True(Station(name).GetDemoInfo("3", out message));
            Assert.Equal("IMEI-B", Query("select imei from tblsimlock"));
        }

        [Theory]
        [InlineData("BELVILIN")]
        [InlineData("LCMESHelper")]
        public void DemoCodes4To6InsertUpdateAndDeleteTheDemoVendors(string name)
        {
            string message;
            Assert.True(Station(name).GetDemoInfo("4", out message));
            // Code 4 inserts three vendors with muser DLL, code 5 sets their eattribute1 to
            // UPDATE, and code 6 deletes them; the later queries read every vendor row, since no
            // others exist.
            Assert.Equal("DemoVendor2|DemoVendor3|DemoVendor4", Query("select vendorcode from tblvendor where muser = 'DLL' order by vendorcode"));
            Assert.True(Station(name).GetDemoInfo("5", out message));
            Assert.Equal("UPDATE|UPDATE|UPDATE", Query("select eattribute1 from tblvendor"));
            Assert.True(Station(name).GetDemoInfo("6", out message));
            Assert.Equal("", Query("select vendorcode from tblvendor"));
        }

        [Theory]
        [InlineData("BELVILIN")]
        [InlineData("LCMESHelper")]
        public void DemoCode4RollsBackEveryInsertWhenOneFails(string name)
        {
            // A DemoVendor3 row under another user makes one of code 4's inserts fail; afterwards
            // only that row remains, so any insert that did succeed was rolled back.
            Exec("insert into tblvendor (vendorcode, muser) values ('DemoVendor3', 'OTHER')");
            string message;
            Assert.False(Station(name).GetDemoInfo("4", out message));
            Assert.Equal("Insert_Error", message);
            Assert.Equal("DemoVendor3", Query("select vendorcode from tblvendor"));
        }

        [Theory]
        [InlineData("BELVILIN", "7")]
        [InlineData("LCMESHelper", "7")]
        [InlineData("BELVILIN", "8")]
        [InlineData("LCMESHelper", "8")]
        public void DemoCodes7And8DeleteTheSimLockRowsOfTheDllVendors(string name, string code)
        {
            // Only V1 and V2 carry muser DLL, so codes 7 and 8 must delete IMEI-A and IMEI-B and
            // leave IMEI-C.
            Exec("insert into tblvendor (vendorcode, imei, muser) values ('V1', 'IMEI-A', 'DLL')",
                "insert into tblvendor (vendorcode, imei, muser) values ('V2', 'IMEI-B', 'DLL')",
                "insert into tblvendor (vendorcode, imei, muser) values ('V3', 'IMEI-C', 'OTHER')",
                "insert into tblsimlock (imei) values ('IMEI-A')", "insert into tblsimlock (imei) values ('IMEI-B')",
                "insert into tblsimlock (imei) values ('IMEI-C')");
            // Kept in a variable, unlike the other tests, so both calls below go to one object.
            dynamic station = Station(name);
            string message;
            Assert.True(station.GetDemoInfo(code, out message));
            Assert.Equal("IMEI-C", Query("select imei from tblsimlock"));
            // The same instance goes on working after the connection it kept open is closed.
            Assert.True(station.GetDemoInfo("1", out message));
        }

        [Theory]
        [InlineData("BELVILIN")]
        [InlineData("LCMESHelper")]
        public void SerialFileNamesAreStoredAndTheNewestIsFoundByImeiOrRunningCard(string name)
        {
            string message, file;
            // The serial and file name are stored trimmed and upper-cased, an empty opcode stays
            // empty, and mdate is the database's current date as YYYYMMDD.
            Assert.True(Station(name).AddSnAndFileName(" sn1 ", "file-a", "", out message));
            Assert.Equal("SN1|FILE-A||" + Query("select to_char(sysdate, 'YYYYMMDD') from dual"),
                Query("select sn || '|' || filename || '|' || opcode || '|' || mdate from tblqcn"));
            // Moving the first row back a day makes the second insert, FILE-B, the newest for SN1.
            Exec("update tblqcn set mdate = mdate - 1");
            Assert.True(Station(name).AddSnAndFileName("SN1", "file-b", "op1", out message));
            // An empty serial still returns true; only the message tells that nothing was stored.
            Assert.True(Station(name).AddSnAndFileName("", "file-c", "", out message));
            Assert.Equal("SN不能为空", message);

            // tblmo2imei ties IMEI1 to SN1, and tblonwipitem ties running card RC1 to SN1 as
            // mcard, so both lookups lead to SN1's newest file.
            Exec("insert into tblmo2imei (serial, mocode, imei1, sn) values (1, 'MO1', 'IMEI1', 'SN1')",
                "insert into tblonwipitem (rcard, mcard, actiontype) values ('RC1', 'SN1', '0')");
            Assert.True(Station(name).GetFileNameByImeiOrTsn("imei1", out file, out message));
            Assert.Equal("FILE-B", file);
            Assert.True(Station(name).GetFileNameByImeiOrTsn("RC1", out file, out message));
            Assert.Equal("FILE-B", file);
            // An unknown key is no error: the call returns true with an empty file name.
            Assert.True(Station(name).GetFileNameByImeiOrTsn("UNKNOWN", out file, out message));
            Assert.Equal("", file);
        }

        [Theory]
        [InlineData("BELVILIN")]
        [InlineData("LCMESHelper")]
        public void SystemDateTimeComesFromTheDatabaseInBothFormats(string name)
        {
            string dateTime, dateTime2, message;
            // The database clock is read before and after the two calls, so both results must fall
            // between these 14-digit readings.
            string before = Query("select to_char(sysdate, 'YYYYMMDDHH24MISS') from dual");
            Assert.True(Station(name).GetSystemDateTime(out dateTime, out message));
            Assert.True(Station(name).GetSystemDateTime2(out dateTime2, out message));
            string after = Query("select to_char(sysdate, 'YYYYMMDDHH24MISS') from dual");
            // GetSystemDateTime gives yyyy/MM/dd HH:mm:ss, so it is reformatted to the same 14
            // digits before the range check.
            DateTime parsed = DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.Matches("^[0-9]{14}$", dateTime2);
            Assert.InRange(parsed.ToString("yyyyMMddHHmmss"), before, after);
            // Strings compare ordinally here, and fixed-width digit strings sort in the same order
            // as the times they encode.
            Assert.InRange(dateTime2, before, after);
        }

        [Fact]
        public void IniValuesAreWrittenAndReadBack()
        {
            string file = LocalService.LOCAL_ULP_CONFIG_PATH + @"\" + LocalService.LOCAL_ULP_CONFIG_NAME;
            Assert.True(LocalService.WriteIni("UInfo", "login", "op1", file));
            // Writing the same key in another section must leave UInfo alone, and the rewrite at
            // the next line replaces the value rather than adding a second one.
            Assert.True(LocalService.WriteIni("Other", "login", "op2", file));
            Assert.True(LocalService.WriteIni("UInfo", "login", "op3", file));
            // Section and key names match regardless of case, and a key never written reads as
            // null.
            Assert.Equal("op3", LocalService.ReadIni("uinfo", "LOGIN", file));
            Assert.Equal("op2", LocalService.ReadIni("Other", "login", file));
            Assert.Null(LocalService.ReadIni("UInfo", "pwd", file));
        }
    }
}
