/*
 * Base class for the database tests. Its constructor deletes the rows of every table in the
 * current schema and points the ini folder at a temp directory without the config file, so each
 * test starts with empty tables and no ini. Helpers run statements, read a query's first column as
 * one string, and write the four UInfo keys. Parallel runs are switched off for the assembly
 * because all tests share one database and one static ini path.
 */
using System.IO;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Common.DomainDataProvider;
using SydaDor.eMES.DLLService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DLLService.Tests
{
    /// <summary>
    /// The MES database of the tests (db/start.sh), emptied before each test, and the ini folder.
    /// </summary>
    public abstract class DbTest
    {
        protected DbTest()
        {
            // The table list comes from information_schema for the connection's current database,
            // so any table added to the schema is emptied too.
            foreach (object table in Provider().GetStringResult(new SQLCondition("select table_name from information_schema.tables where table_schema = database()")))
            {
                Exec("delete from " + table);
            }
            // LOCAL_ULP_CONFIG_PATH is static, so setting it here redirects every LocalService ini
            // read and write that follows.
            LocalService.LOCAL_ULP_CONFIG_PATH = Path.Combine(Path.GetTempPath(), "dllservice-tests");
            Directory.CreateDirectory(LocalService.LOCAL_ULP_CONFIG_PATH);
            // Removing the file rather than the folder clears keys left by an earlier test.
            File.Delete(Path.Combine(LocalService.LOCAL_ULP_CONFIG_PATH, LocalService.LOCAL_ULP_CONFIG_NAME));
        }

        protected static IDomainDataProvider Provider()
        {
            return DomainDataProviderManager.DomainDataProvider();
        }

        protected static void Exec(params string[] statements)
        {
            foreach (string sql in statements)
            {
                Provider().CustomExecute(new SQLCondition(sql));
            }
        }

        /// <summary>
        /// The query's first column, rows joined by '|'; "" when there is no row.
        /// </summary>
        protected static string Query(string sql)
        {
            object[] values = Provider().GetStringResult(new SQLCondition(sql));
            return values == null ? "" : string.Join("|", values);
        }

        protected static void WriteIni(string login, string pwd, string resource)
        {
            string file = LocalService.LOCAL_ULP_CONFIG_PATH + @"\" + LocalService.LOCAL_ULP_CONFIG_NAME;
            LocalService.WriteIni("UInfo", "login", login, file);
            LocalService.WriteIni("UInfo", "pwd", pwd, file);
            LocalService.WriteIni("UInfo", "resource", resource, file);
            // ImagePath is always IMG01, the value the CheckCPUID test expects back.
            LocalService.WriteIni("UInfo", "ImagePath", "IMG01", file);
        }
    }
}
