/*
 * Connects external test stations to the MES database. Each public method takes plain strings,
 * checks them, reads the product's latest simulation record, and reports success as a bool with an
 * error code or message in an out parameter. Scanned codes go through GetSN or GetTSN before
 * lookups. Address and IMEI pools are claimed by moving records through NEW or RELEASE,
 * APPOINTMENT and USED statuses, and SetMobileData posts CONVERT, GOOD or SMTNG actions inside
 * transactions. All methods share the lazily created DataProvider, and their returns after
 * database work call DisposeConn to close its connection.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;

using SydaDor.eMES.BaseSetting;
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.DataCollect;
using SydaDor.eMES.DataCollect.Action;
using SydaDor.eMES.Domain.BaseSetting;
using SydaDor.eMES.Domain.DataCollect;
using SydaDor.eMES.Domain.MOModel;
using SydaDor.eMES.Domain.TSModel;
using SydaDor.eMES.MOModel;
using SydaDor.eMES.Security;
using SydaDor.eMES.Web.Helper;
using SydaDor.eMES.TS;
using SydaDor.eMES.TSModel;
using OleExec = SydaDor.eMES.DataCollect.DataCollectFacade;
using FunLib = SydaDor.eMES.Web.Helper.FormatHelper;
using UserControl;
using SydaDor.eMES.Material;

namespace SydaDor.eMES.DLLService
{
    /// <summary>
    /// Every caller-facing result is an out parameter. Methods with several outputs assign all of
    /// them to empty strings before any check, so every return, early ones included, leaves them
    /// defined. The only mutable state besides the provider is actionCheckStatus, which each
    /// SetMobileData call replaces. The process-wide organisation list in GlobalVariables is also
    /// overwritten by some methods and outlives the call.
    /// </summary>
    public class MESHelper
    {
        #region 
        /// <summary>
        /// Comes from the first constructor or is filled in on the first read of DataProvider.
        /// Every facade, helper and action created in this class is built from the same provider
        /// object. Transaction calls made on DataProvider and the connection closed by DisposeConn
        /// therefore refer to that one instance.
        /// </summary>
        private IDomainDataProvider _domainDataProvider;

        /// <summary>
        /// initializes a new facade instance
        /// </summary>
        /// <param name="domainDataProvider">provider of domain service</param>
        public MESHelper(IDomainDataProvider domainDataProvider)
        {
            // The helper below is built through the DataProvider property, not the argument
            // directly. If null was passed, the property falls back to the manager's default
            // provider, so the helper still receives a usable instance rather than null.
            _domainDataProvider = domainDataProvider;
            _helper = new FacadeHelper(DataProvider);
        }
        /// <summary>
        /// Leaves both fields null. The provider is created on the first read of DataProvider, and
        /// _helper is not assigned on this path at all.
        /// </summary>
        public MESHelper()
        {
        }

        protected IDomainDataProvider DataProvider
        {
            get
            {
                // Lazy creation: the first read that finds no provider asks
                // DomainDataProviderManager for one and caches it in the field. Every later read,
                // including the one in DisposeConn, then returns that same cached instance instead
                // of requesting a new one.
                if (_domainDataProvider == null)
                {
                    _domainDataProvider = Common.DomainDataProvider.DomainDataProviderManager.DomainDataProvider();
                }

                return _domainDataProvider;
            }
        }

        private FacadeHelper _helper;
        /// <summary>
        /// Replaced with a new object at the start of each SetMobileData overload, so nothing from
        /// an earlier call's GOOD action carries over. Its ProductInfo is set to the current
        /// product just before the GOOD action runs, and the action receives it as its status
        /// argument.
        /// </summary>
        ActionCheckStatus actionCheckStatus;
        #endregion 

        /// <summary>
        /// 通过SN获取Tsn
        /// </summary>
        /// <param name="iSN"></param>
        /// <returns></returns>
        private string GetTSN(string iSN)
        {
            // The input is trimmed and upper-cased before the lookup, so " ab1 " and "AB1" resolve
            // to the same value. The second argument is passed as an empty string. A null input
            // throws at Trim. The connection is not closed here; callers close it when they
            // return.
            OleExec olDb = new OleExec(DataProvider);
            return olDb.GetTSN(iSN.Trim().ToUpper(),string.Empty);
        }

        /// <summary>
        /// 通过TSN获取SN
        /// </summary>
        /// <param name="iSN"></param>
        /// <returns></returns>
        private string GetSN(string iSN)
        {
            // Lookup in the other direction from GetTSN, with the same trim and upper-case
            // normalisation. CheckRoutePassed, GetAddressRangeByMO, SetAddressInfo and both
            // SetMobileData overloads use it on the scanned code before reading product or report
            // data.
            OleExec olDb = new OleExec(DataProvider);
            return olDb.GetSN(iSN.Trim().ToUpper());
        }

        /// <summary>
        /// 通序列号获取产品的各种信息
        /// </summary>
        /// <param name="iSN"></param>
        /// <returns></returns>
        private ProductInfo GetProduct(string iSN)
        {
         
            // GetIDInfo returns its data wrapped in a Messages object. This method copies those
            // messages into a fresh list and checks IsSuccess before touching the data.
            Messages messages = new Messages();
            ActionOnLineHelper OnLineHelper = new ActionOnLineHelper(DataProvider);
            messages.AddMessages(OnLineHelper.GetIDInfo(iSN.Trim().ToUpper()));
            ProductInfo productInfo = new ProductInfo();
            if (messages.IsSuccess())
            {
                // On success, the first element of the data's Values array is taken as the
                // ProductInfo. On failure, a new empty ProductInfo is returned instead of null.
                // Callers therefore detect an unknown product by a null LastSimulation, not by a
                // null result.
                productInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
            }
            else
            {
                productInfo = new ProductInfo();
            }
            OnLineHelper = null;
            messages = null;
            return productInfo;
        }
        /// <summary>
        /// 根据托号取生产工单信息
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="oMoCode"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool GetRcardMOInfo(string iSN, out string oMoCode, out string oErrMessage)
        {
            // Assigned before the try so the out parameter is defined even when an exception jumps
            // straight to the catch.
            oMoCode = string.Empty;
            try
            {
                // The input is upper-cased before CleanString. A null iSN throws at ToUpper, and
                // the catch returns that exception's message with false.
                string strIRunningcard = FunLib.CleanString(iSN.ToUpper());
                if (string.IsNullOrEmpty(strIRunningcard))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }

                OleExec olDB = new OleExec(DataProvider);

                // Success depends only on the MO code. A missing report and a report with an empty
                // MOCode both give false with SN_NO_Simulation_Records. A report with MOCode
                // "MO001" gives true, oMoCode "MO001" and an empty error.
                SimulationReport SimulationReport = olDB.GetLastSimulationReport(strIRunningcard);
                oMoCode = SimulationReport == null ? String.Empty : SimulationReport.MOCode;
                oErrMessage = String.IsNullOrEmpty(oMoCode) ? "SN_NO_Simulation_Records" : String.Empty;
                return !String.IsNullOrEmpty(oMoCode);
            }
            catch (Exception e)
            {
                oErrMessage = e.Message;
                // On an exception the catch closes the connection first, and the finally block
                // then calls DisposeConn again. A failure inside DisposeConn is only logged, so
                // the second call does not change the result.
                DisposeConn();
                return false;
            }
            finally
            {
                // The finally block runs after every return in the try, including the early exit
                // for an empty SN. The connection is therefore closed on all paths of this method.
                DisposeConn();
            }
        }
        /// <summary>
        /// 检查用户密码资源调用权限
        /// </summary>
        /// <param name="iUserCode"></param>
        /// <param name="iPassWord"></param>
        /// <param name="iResCode"></param>
        /// <returns></returns>
        public bool CheckUserAndResourcePassed(string iUserCode, string iResCode, string iPassWord, out string oErrMessage)
        {
            // Arguments come in signature order: user code, resource code, password. The checks
            // run in the order empty inputs, user exists, password, resource exists, resource
            // right. The first failing check decides the error code, and only passing all of them
            // returns true.
            try
            {
                oErrMessage = string.Empty;
                // Each of the three inputs is checked after Trim, so whitespace-only values count
                // as empty. A null value throws at Trim and reaches the outer catch. These early
                // exits happen before any facade touches DataProvider, so they skip DisposeConn.
                if (string.IsNullOrEmpty(iUserCode.Trim()))
                {
                    oErrMessage = "UserCode_Is_Empty";
                    return false;
                }
                if (string.IsNullOrEmpty(iResCode.Trim()))
                {
                    oErrMessage = "ResCode_Is_Empty";
                    return false;
                }
                if (string.IsNullOrEmpty(iPassWord.Trim()))
                {
                    oErrMessage = "PassWord_Is_Empty";
                    return false;
                }
                BaseModelFacade baseModelFacade = new BaseModelFacade(DataProvider);
                SecurityFacade securityFacade = new SecurityFacade(DataProvider);
                UserFacade userFacade = new UserFacade(DataProvider);
                // The user must exist before the password is tested. An unknown user code
                // therefore gets UserCode_Is_Not_Exist rather than a password error. Codes are
                // trimmed and upper-cased before every lookup in this method.
                if (userFacade.GetUser(iUserCode.Trim().ToUpper()) == null)
                {
                    oErrMessage = "UserCode_Is_Not_Exist";
                    DisposeConn();
                    return false;
                }
                try
                {
                    // The password is trimmed and upper-cased before LoginCheck, so "abc" and
                    // "ABC" reach it as the same value. A null result from LoginCheck and the
                    // $Error_Password_Not_Match exception both map to Password_Not_Match_UserCode.
                    if (securityFacade.LoginCheck(iUserCode.Trim().ToUpper(),iPassWord.Trim().ToUpper()) == null)
                    {
                        oErrMessage = "Password_Not_Match_UserCode";
                        DisposeConn();
                        return false;
                    }
                }
                catch (Exception k)
                {
                    // LoginCheck reports failures as exceptions whose message is a key starting
                    // with '$'. The two keys handled here are turned into this method's own codes.
                    // Any other key is returned with '$' replaced by a space and then trimmed, so
                    // "$Error_X" becomes "Error_X".
                    if (k.Message == "$Error_Password_Not_Match")
                    {	//密码错误
                        oErrMessage = "Password_Not_Match_UserCode";
                        DisposeConn();
                        return false;
                    }

                    if (k.Message == "$Error_User_Not_Belong_To_Any_User_Group")
                    {
                        oErrMessage = "User_Not_Belong_To_Any_User_Group";
                        DisposeConn();
                        return false;
                    }

                    oErrMessage = k.Message.Replace('$', ' ').Trim();
                    DisposeConn();
                    return false;
                } 
                // The resource is checked only after a successful login, so a wrong password is
                // reported even when the resource code is also wrong.
                if (baseModelFacade.GetResource(iResCode.Trim().ToUpper()) == null)
                {
                    oErrMessage = "ResCode_Is_Not_Exist";
                    DisposeConn();
                    return false;
                }
                // Last check: the user must hold the right to log on at this resource. Both codes
                // are trimmed and upper-cased, the same form used by the earlier lookups.
                if (!securityFacade.CheckResourceRight(iUserCode.Trim().ToUpper(), iResCode.Trim().ToUpper()))
                {
                    oErrMessage = "UserCode_Has_No_Right_To_Logon_This_ResCode";
                    DisposeConn();
                    return false;
                }
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the facades outside the inner LoginCheck block land here. They
                // use the same '$' clean-up, so a key such as "$Error_Y" is returned as "Error_Y".
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                return false;
            }         
        }
        /// <summary>
        ///  检查SN是否被Route
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iResCode"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool CheckRoutePassed(string iSN,string iResCode, out string oErrMessage)
        {
            try
            {
                // SN and resource code are required after Trim. A null value throws at Trim and
                // the outer catch returns the exception message. These exits come before any
                // facade is created, so they do not call DisposeConn.
                oErrMessage = string.Empty;
                if (string.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }
                if (string.IsNullOrEmpty(iResCode.Trim()))
                {
                    oErrMessage = "ResCode_Is_Empty";
                    return false;
                }
                BaseModelFacade baseModelFacade = new BaseModelFacade(DataProvider);
                // The resource code is cleaned and upper-cased. The resource must exist because
                // its OrganizationID is needed for the next lookup.
                object objResource = baseModelFacade.GetResource(FunLib.CleanString(iResCode).ToUpper());
                if (objResource == null)
                {
                    oErrMessage = "ResCode_Is_Not_Exists_IN_MES";
                    DisposeConn();
                    return false;
                }
                // The resource's organisation replaces the whole content of
                // GlobalVariables.CurrentOrganizations. This list is shared global state and stays
                // set after the method returns, so the resource handled last decides its content
                // for any later code that reads it. A resource whose organisation cannot be found
                // fails the call before the list is touched.
                object objOrganization = baseModelFacade.GetOrg(((SydaDor.eMES.Domain.BaseSetting.Resource)objResource).OrganizationID);
                if (objOrganization != null)
                {
                    GlobalVariables.CurrentOrganizations.Clear();
                    GlobalVariables.CurrentOrganizations.Add((SydaDor.eMES.Domain.BaseSetting.Organization)objOrganization);
                }
                else
                {
                    oErrMessage = "No_Organization_Of_The_Resource";
                    DisposeConn();
                    return false;
                }
                // The scanned code is converted by GetSN and then passed to GetProduct. Because
                // GetProduct never returns null, an unknown code shows up as a null LastSimulation
                // and gives SN_Not_Exist.
                string strTSN = GetSN(iSN.Trim().ToUpper());
                ProductInfo productInfo = GetProduct(strTSN);
                if (productInfo.LastSimulation == null)
                {
                    oErrMessage = "SN_Not_Exist";
                    DisposeConn();
                    return false;
                }
                bool UndoNG = false;
                // UndoNG is decided in two steps. When the app setting key is missing, the
                // database parameter APPSETTINGS/UNDONG decides, and only the exact text "1"
                // enables it. When the key is present, the database is not read, and only the
                // value "1" enables it. For example, a missing key with parameter "1" gives true,
                // while key "0" gives false whatever the parameter holds.
                if (ConfigurationSettings.AppSettings["UndoNG"] == null)
                {
                    string UndoNGString = new SystemSettingFacade(DataProvider).GetParameterAlias("APPSETTINGS", "UNDONG");
                    if (!string.IsNullOrEmpty(UndoNGString) && UndoNGString.Equals("1"))
                    {
                        UndoNG = true;
                    }
                }
                if (ConfigurationSettings.AppSettings["UndoNG"] == "1")
                {
                    UndoNG = true;
                }

                if (UndoNG)
                {
                    //判断资源映射工序
                    BaseModelFacade baseMaintain = new BaseModelFacade(DataProvider);
                    ItemFacade itemFacade = new ItemFacade(DataProvider);
                    // Runs only with UndoNG on. The resource must map to an operation, and that
                    // operation code is then looked up on the product's item and route taken from
                    // the last simulation record.
                    object objOperation = baseMaintain.GetOperationByResource(FunLib.CleanString(iResCode).ToUpper());
                    if (objOperation == null)
                    {
                        oErrMessage="ResCode_And_OPCode_Not_ Related ";
                        DisposeConn();
                        return false;
                    }
                    string strResCodeOPCode = (objOperation as Operation2Resource).OPCode;

                    string strOPActivity = string.Empty;

                    // If the lookup throws, RollbackTransaction is called on the shared provider
                    // before OPCode_Mapping_ItemRoute_Wrong is returned. A lookup that only
                    // returns null gives ResCode_Mapping_OPCode_Is_Not_IN_MES instead.
                    try
                    {
                        object objItemRoute2Operation = itemFacade.GetItemRoute2Operation(productInfo.LastSimulation.ItemCode.ToUpper(),productInfo.LastSimulation.RouteCode.ToUpper(), strResCodeOPCode);

                        if (objItemRoute2Operation == null)
                        {
                            oErrMessage = "ResCode_Mapping_OPCode_Is_Not_IN_MES ";
                            DisposeConn();
                            return false;
                        }                        

                        // OPControl is a string of flags read by character position. Positions 1
                        // and 2 are the ones tested below and in SetMobileData, where they are
                        // marked as ID-translate and testing.
                        strOPActivity = (objItemRoute2Operation as SydaDor.eMES.Domain.MOModel.ItemRoute2OP).OPControl;
                    }
                    catch (Exception)
                    {
                        DataProvider.RollbackTransaction();
                        oErrMessage = "OPCode_Mapping_ItemRoute_Wrong ";
                        DisposeConn();
                        return false;
                    }

                    //isInit workstation and previous is sckout then allow undo ng
                    if (strOPActivity[1].Equals('1') || strOPActivity[2].Equals('1'))
                    {

                        // Reached when OPControl has '1' at position 1 or 2. An OPControl shorter
                        // than three characters throws at the index, and the outer catch returns
                        // the exception text.
                        SydaDor.eMES.TS.TSFacade tSFacade = new TSFacade(DataProvider);

                        Domain.TS.TS lastTSRecord = null;
                        // Early success for undoing an NG result. The last record must be NG, its
                        // operation must map to this resource, and the card's latest test record
                        // must still have status tsstatus_new. When all of these hold, the route
                        // check below is skipped and true is returned.
                        if (productInfo!=null && productInfo.LastSimulation != null 
                            && productInfo.LastSimulation.ProductStatus == "NG" 
                            && baseMaintain.GetOperation2Resource(productInfo.LastSimulation.OPCode, iResCode.Trim().ToUpper()) != null)
                        {
                            lastTSRecord = (Domain.TS.TS)tSFacade.GetCardLastTSRecord(productInfo.LastSimulation.RunningCard);

                            if (lastTSRecord != null && lastTSRecord.TSStatus == "tsstatus_new")
                            {
                                DisposeConn();
                                return true;
                            }
                        }
                    }
                }

                //调用关站DC的作业

                ActionOnLineHelper OnLineHelper = new ActionOnLineHelper(DataProvider);
                // Otherwise the route is checked as for a GOOD result on the card from the last
                // simulation, with "DLL" as the user. Only CheckID is called here, not an action's
                // Execute, and no transaction is begun.
                Messages messages = OnLineHelper.CheckID(
                    new ActionEventArgs("GOOD", productInfo.LastSimulation.RunningCard, "DLL", iResCode.Trim().ToUpper(), productInfo));

                if (messages.IsSuccess())
                {
                    DisposeConn();
                    return true;
                }
                else
                {
                    // The error text comes from the first message. Its Body is used when
                    // non-empty, otherwise its exception's message, in both cases with '$'
                    // replaced by a space and the result trimmed.
                    if (messages.Objects(0).Body == string.Empty)
                    {
                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                    }
                    else
                    {
                        oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                    }
                    DisposeConn();
                    return false;
                }
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                return false;
            }
        }
        /// <summary>
        /// 通过生产工单获取WIFI和蓝牙
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="oWIFI"></param>
        /// <param name="oBT"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool GetAddressRangeByMO(string iSN, out string oWIFI, out string oBT, out string oCode1, out string oCode2, out string oCode3, out string oErrMessage)
        {
            try
            {
                // All six out values are assigned before validation, so the empty-SN return leaves
                // them defined. The catch assigns them again because the language does not treat
                // assignments made in a try as done when the catch runs.
                oWIFI = string.Empty;
                oBT = string.Empty;
                oCode1 = string.Empty;
                oCode2 = string.Empty;
                oCode3 = string.Empty;
                oErrMessage = string.Empty;
                if (string.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }
                // The scan is converted with GetSN here, while the IMEI methods use GetTSN. The
                // latest report is read through MaterialFacade, and its MO code scopes every pool
                // lookup below.
                object objIsSimulationReport = new MaterialFacade(DataProvider).GetLastSimulationReport(GetSN(iSN.Trim().ToUpper()));
                if (objIsSimulationReport == null)
                {
                    oErrMessage = "SN2SimulationReport_Not_Exist";
                    DisposeConn();
                    return false;
                }
                SimulationReport objSimulationReport = objIsSimulationReport as SimulationReport;
                MOFacade MoFacade = new MOFacade(DataProvider);
                // First looks for a record already bound to this SN under the report's MO, with an
                // empty third argument. A hit returns its stored values without changing anything,
                // so repeated calls for one SN give the same addresses.
                object objMO2MacBT = MoFacade.GetMO2MacBT(iSN.Trim().ToUpper(), objSimulationReport.MOCode, string.Empty);
                if (objMO2MacBT != null)
                {
                    MO2MacBT ThisMO2MacBT = objMO2MacBT as MO2MacBT;
                    oWIFI = ThisMO2MacBT.Mac;
                    oBT = ThisMO2MacBT.BT;
                    oCode1 = ThisMO2MacBT.Code1;
                    oCode2 = ThisMO2MacBT.Code2;
                    oCode3 = ThisMO2MacBT.Code3;
                    DisposeConn();
                    return true;
                }
                else
                {
                    // With no bound record, one record of the MO in status NEW is taken from the
                    // pool. It is reserved with this SN, user DLL, the database date and time, and
                    // status APPOINTMENT. An empty pool fails with SN_Has_No_Data_In_MO2MacBT.
                    object objNewMO2MacBT = MoFacade.GetMO2MacBTByMOCodeAndStatus(objSimulationReport.MOCode,"NEW");
                    if (objNewMO2MacBT == null)
                    {
                        oErrMessage = "SN_Has_No_Data_In_MO2MacBT";
                        DisposeConn();
                        return false;
                    }
                    else
                    {
                        MO2MacBT NewMO2MacBT = objNewMO2MacBT as MO2MacBT;
                        // The stamp is read from the database through FormatHelper, so maintain
                        // dates follow the database clock rather than the local machine.
                        DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);

                        try
                        {
                            NewMO2MacBT.MaintainUser = "DLL";
                            NewMO2MacBT.MaintainDate = dbDateTime.DBDate;
                            NewMO2MacBT.MaintainTime = dbDateTime.DBTime;
                            NewMO2MacBT.SN = iSN.Trim().ToUpper();
                            NewMO2MacBT.Status = "APPOINTMENT";
                            // The update is not wrapped in an explicit transaction. If it throws,
                            // the caller gets Mac_And_BT_Assign_Fail and empty values, and the
                            // changes made to the in-memory record go unused.
                            MoFacade.UpdateMO2MacBT(NewMO2MacBT);
                        }
                        catch
                        {
                            oErrMessage = "Mac_And_BT_Assign_Fail";
                            DisposeConn();
                            return false;
                        }
                        // Values are copied out only after the update has succeeded, so a caller
                        // receives addresses only once they are recorded against this SN.
                        oWIFI = NewMO2MacBT.Mac;
                        oBT = NewMO2MacBT.BT;
                        oCode1 = NewMO2MacBT.Code1;
                        oCode2 = NewMO2MacBT.Code2;
                        oCode3 = NewMO2MacBT.Code3;
                        DisposeConn();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                oWIFI = string.Empty; 
                oBT = string.Empty;
                oCode1 = string.Empty;
                oCode2 = string.Empty;
                oCode3 = string.Empty;
                return false;
            }
        }
        /// <summary>
        /// 通过托号、产品序列号校验WIFI、蓝牙
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iWIFI"></param>
        /// <param name="iBT"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool SetAddressInfo(string iSN, string iWIFI, string iBT, string iCode1, string iCode2, string iCode3, out string oErrMessage)
        {
            try
            {
                oErrMessage = string.Empty;
                if (string.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }
                // At least one of the five values must be non-empty after Trim. A null in any of
                // them throws at Trim, and the catch returns the exception text.
                if (string.IsNullOrEmpty(iWIFI.Trim()) && string.IsNullOrEmpty(iBT.Trim())
                    && string.IsNullOrEmpty(iCode1.Trim()) && string.IsNullOrEmpty(iCode2.Trim()) && string.IsNullOrEmpty(iCode3.Trim()))
                {
                    oErrMessage = "WIFI_BT_Code1_Code2_Code3_Can_Not_Be_Empty_At_The_Same_Time";
                    return false;
                }
                object objIsSimulationReport = new MaterialFacade(DataProvider).GetLastSimulationReport(GetSN(iSN.Trim().ToUpper()));
                if (objIsSimulationReport == null)
                {
                    oErrMessage = "SN2SimulationReport_Not_Exist";
                    DisposeConn();
                    return false;
                }
                SimulationReport objSimulationReport = objIsSimulationReport as SimulationReport;
                MOFacade MoFacade = new MOFacade(DataProvider);
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                // Only a record already bound to this SN under its MO can be confirmed, such as
                // one reserved by GetAddressRangeByMO. An SN with no reserved record fails with
                // SN_Has_No_Data_In_MO2MacBT.
                object objMO2MacBT = MoFacade.GetMO2MacBT(iSN.Trim().ToUpper(), objSimulationReport.MOCode, string.Empty);
                if (objMO2MacBT == null)
                {
                    oErrMessage = "SN_Has_No_Data_In_MO2MacBT";
                    DisposeConn();
                    return false;
                }
                MO2MacBT ThisMO2MacBT = objMO2MacBT as MO2MacBT;
                // Every field is compared, empty ones too. Each input is trimmed and upper-cased,
                // then compared with the stored value by exact, case-sensitive string equality.
                // Stored BT "AB12" matches input " ab12 ", but an empty input against a stored
                // non-empty value fails. The checks run in the order WIFI, BT, Code1, Code2,
                // Code3, and the first mismatch decides the error code.
                if (iWIFI.Trim().ToUpper()!=ThisMO2MacBT.Mac)
                {
                    oErrMessage = "WIFI_Not_Match";
                    DisposeConn();
                    return false;
                }
                if (iBT.Trim().ToUpper() != ThisMO2MacBT.BT)
                {
                    oErrMessage = "BT_Not_Match";
                    DisposeConn();
                    return false;
                }
                if (iCode1.Trim().ToUpper() != ThisMO2MacBT.Code1)
                {
                    oErrMessage = "Code1_Not_Match";
                    DisposeConn();
                    return false;
                }
                if (iCode2.Trim().ToUpper() != ThisMO2MacBT.Code2)
                {
                    oErrMessage = "Code2_Not_Match";
                    DisposeConn();
                    return false;
                }
                if (iCode3.Trim().ToUpper() != ThisMO2MacBT.Code3)
                {
                    oErrMessage = "Code3_Not_Match";
                    DisposeConn();
                    return false;
                }
                // A record already in USED returns true without any write, so confirming the same
                // values twice succeeds both times.
                if (ThisMO2MacBT.Status == "USED")
                {
                    DisposeConn();
                    return true;
                }
                // Otherwise the record moves to USED with user DLL and the stamp taken before the
                // lookup. A failing update gives Mac_And_BT_Change_Assign_To_Used_Fail.
                try
                {
                    ThisMO2MacBT.Status = "USED";
                    ThisMO2MacBT.MaintainUser = "DLL";
                    ThisMO2MacBT.MaintainDate = dbDateTime.DBDate;
                    ThisMO2MacBT.MaintainTime = dbDateTime.DBTime;
                    MoFacade.UpdateMO2MacBT(ThisMO2MacBT);
                }
                catch
                {
                    oErrMessage = "Mac_And_BT_Change_Assign_To_Used_Fail";
                    DisposeConn();
                    return false;
                }
                DisposeConn();
                return true;               
            }
            catch (Exception ex)
            {
                oErrMessage=ex.Message.Replace('$',' ').Trim();
                DisposeConn();
                return false;
            }
        }
        /// <summary>
        /// 保存测试数据
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iClass"></param>
        /// <param name="iSubClass1"></param>
        /// <param name="iSubClass2"></param>
        /// <param name="iSubClass3"></param>
        /// <param name="iMaxValue"></param>
        /// <param name="iMinValue"></param>
        /// <param name="iActualValue"></param>
        /// <param name="iValue1"></param>
        /// <param name="iValue2"></param>
        /// <param name="iValue3"></param>
        /// <param name="iTestResult"></param>
        /// <param name="iResCode"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool SetTestDetail(string iSN, string iClass, string iSubClass1, string iSubClass2, string iSubClass3, string iMaxValue, string iMinValue, string iActualValue, string iValue1, string iValue2, string iValue3, string iTestResult, string iResCode, out string oErrMessage)
        {
            try
            {
                oErrMessage = String.Empty;


                // Class, max value, min value, actual value and resource are required. The three
                // subclasses, the three extra values and the test result are not checked, but each
                // is trimmed below, so a null in any of them throws and is reported by the catch.
                if (String.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }
                if (String.IsNullOrEmpty(iClass.Trim()))
                {
                    oErrMessage = "Class_Is_Empty";
                    return false;
                }
                
                if (String.IsNullOrEmpty(iMaxValue.Trim()))
                {
                    oErrMessage = "MaxValue_Is_Empty";
                    return false;
                }

                if (String.IsNullOrEmpty(iMinValue.Trim()))
                {
                    oErrMessage = "MinValue_Is_Empty";
                    return false;
                }

                if (String.IsNullOrEmpty(iActualValue.Trim()))
                {
                    oErrMessage = "ActualValue_Is_Empty";
                    return false;
                }

                if (String.IsNullOrEmpty(iResCode.Trim()))
                {
                    oErrMessage = "ResCode_Is_Empty";
                    return false;
                }

                // The code from GetTSN is used for the report lookup and is also what gets stored
                // as Rcard, not the scanned SN itself.
                string strTSN = GetTSN(iSN.Trim().ToUpper());

                object objIsSimulationReport = new MaterialFacade(DataProvider).GetLastSimulationReport(strTSN);
                if (objIsSimulationReport == null)
                {
                    oErrMessage = "SN2SimulationReport_Not_Exist";
                    DisposeConn();
                    return false;
                }

                // MO and item come from the latest report, so the saved detail records the order
                // and item the card was on at save time.
                string ThisMOCode = (objIsSimulationReport as SimulationReport).MOCode;
                string ThisItemCode = (objIsSimulationReport as SimulationReport).ItemCode;

                //判断资源映射工序
                BaseModelFacade baseMaintain = new BaseModelFacade(DataProvider);
                // Both the resource and its operation mapping must exist. The resource also
                // supplies the step sequence code stored as SSCode, and the mapping supplies the
                // OPCode.
                object objResource = baseMaintain.GetResource(FunLib.CleanString(iResCode).ToUpper());

                if (objResource == null)
                {
                    oErrMessage = "ResCode_Is_Not_Exists_IN_MES";
                    DisposeConn();
                    return false;
                }
                object objOperation = baseMaintain.GetOperationByResource(FunLib.CleanString(iResCode).ToUpper());
                if (objOperation == null)
                {
                    oErrMessage = "ResCode_And_OPCode_Not_ Related ";
                    DisposeConn();
                    return false;
                }
                string ThisResCodeOPCode = (objOperation as Operation2Resource).OPCode;

                string ThisSSCode = (objResource as Resource).StepSequenceCode;
                
                DBDateTime dbDateTime=FormatHelper.GetNowDBDateTime(DataProvider);
                // All text fields are trimmed. Class and subclass names are also upper-cased,
                // while limits, values and the result keep their letter case, so a result of
                // "pass" is stored as "pass".
                DllTestDetail liDllTestDetail = new DllTestDetail();
                liDllTestDetail.ActualValue = iActualValue.Trim();
                liDllTestDetail.Class = iClass.Trim().ToUpper();                
                liDllTestDetail.MaintainDate = dbDateTime.DBDate;
                liDllTestDetail.MaintainTime = dbDateTime.DBTime;
                liDllTestDetail.MaxValue = iMaxValue.Trim();
                liDllTestDetail.MinValue = iMinValue.Trim();
                liDllTestDetail.Rcard = strTSN;                
                liDllTestDetail.TestResult = iTestResult.Trim();
                liDllTestDetail.SubClass1 = iSubClass1.Trim().ToUpper();
                liDllTestDetail.SubClass2 = iSubClass2.Trim().ToUpper();
                liDllTestDetail.SubClass3 = iSubClass3.Trim().ToUpper();
                liDllTestDetail.Value1 = iValue1.Trim();
                liDllTestDetail.Value2 = iValue2.Trim();
                liDllTestDetail.Value3 = iValue3.Trim();
                liDllTestDetail.MOCode = ThisMOCode;
                liDllTestDetail.ItemCode = ThisItemCode;
                liDllTestDetail.ResCode = iResCode.Trim().ToUpper();
                liDllTestDetail.OPCode = ThisResCodeOPCode;
                liDllTestDetail.SSCode = ThisSSCode;
                MOFacade MoFacade = new MOFacade(DataProvider);
                try
                {
                    // Any failure of the insert maps to TestDetail_Save_Fail. No transaction wraps
                    // the insert, and one row is added per call.
                    MoFacade.AddDllTestDetail(liDllTestDetail);
                }
                catch
                {
                    oErrMessage = "TestDetail_Save_Fail";
                    DisposeConn();
                    return false;
                }
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                return false;
            }
        }
        /// <summary>
        /// 获取IMEI和NetCode
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iIMEI"></param>
        /// <param name="iNetCode"></param>
        /// <param name="oIMEI1"></param>
        /// <param name="oIMEI2"></param>
        /// <param name="oMEID"></param>
        /// <param name="oNetCode"></param>
        /// <param name="oPSN"></param>
        /// <param name="oID1"></param>
        /// <param name="oID2"></param>
        /// <param name="oID3"></param>
        /// <param name="oID4"></param>
        /// <param name="oID5"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool GetMEIOrNetCodeRange(string iSN,string iIMEI,string iNetCode,out  string oIMEI1,out string oIMEI2,out string oMEID,out string oNetCode,out string oPSN,out string oID1,out string oID2,out string oID3,out string oID4,out string oID5,out string oErrMessage)
        {
            try
            {
                // All ten number outputs and the error text start empty, so every early return
                // leaves them defined. The catch resets them for the same reason.
                oIMEI1 = string.Empty;
                oIMEI2 = string.Empty;
                oMEID = string.Empty;
                oNetCode = string.Empty;
                oPSN = string.Empty;
                oID1 = string.Empty;
                oID2 = string.Empty;
                oID3 = string.Empty;
                oID4 = string.Empty;
                oID5 = string.Empty;
                oErrMessage = string.Empty;

                if (string.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }
                
                // The scan is converted with GetTSN. That code is used both to find the latest
                // report and as the card key stored on any record reserved below.
                string strTSN = GetTSN(iSN.Trim().ToUpper());
                object objIsSimulationReport = new MaterialFacade(DataProvider).GetLastSimulationReport(strTSN);
                if (objIsSimulationReport == null)
                {
                    oErrMessage = "SN2SimulationReport_Not_Exist";
                    DisposeConn();
                    return false;
                }
                string ThisMOCode=(objIsSimulationReport as SimulationReport).MOCode;

                MOFacade MoFacade = new MOFacade(DataProvider);
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                // Records which input located the record: "NetCode", "IMEI", or "SN" when both
                // were given. It becomes the prefix of the _Has_Been_Used error.
                string whichdata = "";
                MO2IMEI ThisMO2IMEI = null;
                // Mode 1, both inputs empty: hand out a number set. The method first asks for a
                // record tied to this TSN under the MO, passing "RELEASE" as the status argument.
                // A hit is returned unchanged, so repeated calls for one card give the same
                // numbers.
                if (string.IsNullOrEmpty(iIMEI.Trim()) && string.IsNullOrEmpty(iNetCode.Trim()))
                {
                    object objMO2IMEIByTSN = MoFacade.GetMO2IMEIByMOCodeAndStatusAndTsn(ThisMOCode, strTSN, "RELEASE");
                    if (objMO2IMEIByTSN != null)
                    {
                         ThisMO2IMEI = objMO2IMEIByTSN as MO2IMEI;
                    }
                    else
                    {
                        // With no record for the card, one record is taken using the status
                        // arguments "NEW" and "RELEASE". An empty result fails with
                        // SN_Has_No_Data_In_MO2IMEI.
                        object objNewMO2IMEI = MoFacade.GetMO2IMEIByMOCodeAndStatus(ThisMOCode, "NEW", "RELEASE");
                        if (objNewMO2IMEI == null)
                        {
                            oErrMessage = "SN_Has_No_Data_In_MO2IMEI";
                            DisposeConn();
                            return false;
                        }
                        else
                        {
                            // The chosen record is reserved in one update, without a transaction.
                            // It receives user DLL, the database date and time, the scanned SN,
                            // the TSN and status APPOINTMENT. A failure gives MO2IMEI_Assign_Fail.
                            ThisMO2IMEI = objNewMO2IMEI as MO2IMEI;
                             try
                            {
                                ThisMO2IMEI.MUser = "DLL";
                                ThisMO2IMEI.Mdate = dbDateTime.DBDate;
                                ThisMO2IMEI.Mtime = dbDateTime.DBTime;
                                ThisMO2IMEI.SN = iSN.Trim().ToUpper();
                                ThisMO2IMEI.Tsn = strTSN;
                                ThisMO2IMEI.Status = "APPOINTMENT";
                                MoFacade.UpdateMO2IMEI(ThisMO2IMEI);
                            }
                            catch
                            {
                                oErrMessage = "MO2IMEI_Assign_Fail";
                                DisposeConn();
                                return false;
                            }
                        }
                    }
                    // Mode 1 returns here, so the replace and ownership logic below applies only
                    // when an IMEI or net code was given.
                    oIMEI1 = ThisMO2IMEI.IMEI1;
                    oIMEI2 = ThisMO2IMEI.IMEI2;
                    oMEID = ThisMO2IMEI.MEID;
                    oNetCode = ThisMO2IMEI.NetCode;
                    oPSN = ThisMO2IMEI.Psn;
                    oID1 = ThisMO2IMEI.ID1;
                    oID2 = ThisMO2IMEI.ID2;
                    oID3 = ThisMO2IMEI.ID3;
                    oID4 = ThisMO2IMEI.ID4;
                    oID5 = ThisMO2IMEI.ID5;
                    DisposeConn();
                    return true;
                }

                // Mode 2, only a net code: the record is looked up by MO and upper-cased net code,
                // with an empty TSN argument.
                if (string.IsNullOrEmpty(iIMEI.Trim()) && !string.IsNullOrEmpty(iNetCode.Trim()))
                {
                    object objMO2IMEI = MoFacade.GetMO2IMEIByNetCode(ThisMOCode, string.Empty, iNetCode.Trim().ToUpper());
                    if (objMO2IMEI == null)
                    {
                        oErrMessage = "SN_Has_No_Data_In_MO2IMEI";
                        DisposeConn();
                        return false;
                    }
                    ThisMO2IMEI = objMO2IMEI as MO2IMEI; 
                    DisposeConn();
                    whichdata = "NetCode";
                }
                else if (!string.IsNullOrEmpty(iIMEI.Trim()) && string.IsNullOrEmpty(iNetCode.Trim()))
                {
                    // Mode 3, only an IMEI: the record is looked up by MO and upper-cased IMEI,
                    // with an empty TSN argument.
                    object objMO2IMEI = MoFacade.GetMO2IMEI(ThisMOCode, string.Empty, iIMEI.Trim().ToUpper());
                    if (objMO2IMEI == null)
                    {
                        oErrMessage = "SN_Has_No_Data_In_MO2IMEI";
                        DisposeConn();
                        return false;
                    }
                    ThisMO2IMEI = objMO2IMEI as MO2IMEI;                    
                    whichdata = "IMEI";
                }
                else if (!string.IsNullOrEmpty(iIMEI.Trim()) && !string.IsNullOrEmpty(iNetCode.Trim()))
                {
                    // Mode 4, both given: one record must match the MO, the IMEI and the net code
                    // together. A pair that belongs to two different records is not found.
                    object objMO2IMEI=MoFacade.GetMO2IMEIByMOCodeAndIMEIAndNetCode(ThisMOCode, iIMEI.Trim().ToUpper(), iNetCode.Trim().ToUpper());
                    if (objMO2IMEI == null)
                    {
                        oErrMessage = "SN_Has_No_Data_In_MO2IMEI";
                        DisposeConn();
                        return false;
                    }
                    ThisMO2IMEI = objMO2IMEI as MO2IMEI;  
                    whichdata = "SN";
                }

                // A record in NEW or RELEASE is free. If the card holds no record yet, the free
                // record is reserved for this card. If the card already holds one, the old record
                // is logged and released and the free one reserved, all in one transaction. Any
                // other status means the record is taken.
                if (ThisMO2IMEI.Status == "NEW" || ThisMO2IMEI.Status == "RELEASE")
                {
                    // The card's current record is found by MO and TSN with an empty IMEI
                    // argument. A null result means the card holds nothing yet, so a plain
                    // reservation is made without a transaction.
                    object obj = MoFacade.GetMO2IMEI(ThisMOCode, strTSN, string.Empty);
                    if (obj == null)
                    {
                        ThisMO2IMEI.Status = "APPOINTMENT";
                        ThisMO2IMEI.MUser = "DLL";
                        ThisMO2IMEI.Tsn = strTSN;
                        ThisMO2IMEI.SN = iSN.Trim().ToUpper();
                        ThisMO2IMEI.Mdate = dbDateTime.DBDate;
                        ThisMO2IMEI.Mtime = dbDateTime.DBTime;
                        MoFacade.UpdateMO2IMEI(ThisMO2IMEI);
                    }
                    else
                    {
                        DataProvider.BeginTransaction();
                        try
                        {
                            
                            // The log row copies every number field of the card's previous record,
                            // its SN and TSN, and its serial as TSerial. It is marked REPLACE, so
                            // the replacement can be traced after the old record is cleared.
                            Mo2IMEIlog liMo2IMEIlog = new Mo2IMEIlog();
                            MO2IMEI _mo2IMEI = obj as MO2IMEI;
                            liMo2IMEIlog.CDate = dbDateTime.DBDate;
                            liMo2IMEIlog.CTime = dbDateTime.DBTime;
                            liMo2IMEIlog.CUser = "DLL";
                            liMo2IMEIlog.Eattribute1 = _mo2IMEI.Eattribute1;
                            liMo2IMEIlog.ID1 = _mo2IMEI.ID1;
                            liMo2IMEIlog.ID2 = _mo2IMEI.ID2;
                            liMo2IMEIlog.ID3 = _mo2IMEI.ID3;
                            liMo2IMEIlog.ID4 = _mo2IMEI.ID4;
                            liMo2IMEIlog.ID5 = _mo2IMEI.ID5;
                            liMo2IMEIlog.IMEI1 = _mo2IMEI.IMEI1;
                            liMo2IMEIlog.IMEI2 = _mo2IMEI.IMEI2;
                            liMo2IMEIlog.MaintainDate = dbDateTime.DBDate;
                            liMo2IMEIlog.MaintainTime = dbDateTime.DBTime;
                            liMo2IMEIlog.MaintainUser = "DLL";
                            liMo2IMEIlog.MEID = _mo2IMEI.MEID;
                            liMo2IMEIlog.MoCode = _mo2IMEI.MoCode;
                            liMo2IMEIlog.NetCode = _mo2IMEI.NetCode;
                            liMo2IMEIlog.PSN = _mo2IMEI.Psn;
                            liMo2IMEIlog.SN = _mo2IMEI.SN;
                            liMo2IMEIlog.TSN = _mo2IMEI.Tsn;
                            liMo2IMEIlog.Status = "REPLACE";
                            liMo2IMEIlog.TSerial = _mo2IMEI.Serial;

                            MoFacade.AddMO2IMEILog(liMo2IMEIlog);

                            // The old record loses its SN and TSN and goes back to RELEASE. The
                            // log insert and both updates commit together, or all roll back on any
                            // exception and return MO2IMEI_Assign_Fail.
                            _mo2IMEI.Tsn="";
                            _mo2IMEI.SN="";
                            _mo2IMEI.Status="RELEASE";
                            _mo2IMEI.MUser="DLL";
                            _mo2IMEI.Mdate=dbDateTime.DBDate;
                            _mo2IMEI.Mtime=dbDateTime.DBTime;
                            MoFacade.UpdateMO2IMEI(_mo2IMEI);

                            ThisMO2IMEI.Status="APPOINTMENT";
                            ThisMO2IMEI.SN=iSN.Trim().ToUpper();
                            ThisMO2IMEI.Tsn=strTSN;
                            ThisMO2IMEI.MUser="DLL";
                            ThisMO2IMEI.Mdate=dbDateTime.DBDate;
                            ThisMO2IMEI.Mtime=dbDateTime.DBTime;
                            MoFacade.UpdateMO2IMEI(ThisMO2IMEI);

                            DataProvider.CommitTransaction();
                        }
                        catch
                        {
                            DataProvider.RollbackTransaction();
                            oErrMessage = "MO2IMEI_Assign_Fail";
                            DisposeConn();
                            return false;
                        }
                    }
                }
                else
                {
                    // For a taken record, only the card that holds it may read it again. A record
                    // held by TSN "T1" and requested for "T2" by IMEI returns
                    // "IMEI_Has_Been_Used". The same request from "T1" succeeds without any write.
                    if (strTSN != ThisMO2IMEI.Tsn)
                    {
                        oErrMessage = whichdata + "_Has_Been_Used";
                        DisposeConn();
                        return false;
                    }
                }
                oIMEI1 = ThisMO2IMEI.IMEI1;
                oIMEI2 = ThisMO2IMEI.IMEI2;
                oMEID = ThisMO2IMEI.MEID;
                oNetCode = ThisMO2IMEI.NetCode;
                oPSN = ThisMO2IMEI.Psn;
                oID1 = ThisMO2IMEI.ID1;
                oID2 = ThisMO2IMEI.ID2;
                oID3 = ThisMO2IMEI.ID3;
                oID4 = ThisMO2IMEI.ID4;
                oID5 = ThisMO2IMEI.ID5;
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                oIMEI1 = string.Empty;
                oIMEI2 = string.Empty;
                oMEID = string.Empty;
                oNetCode = string.Empty;
                oPSN = string.Empty;
                oID1 = string.Empty;
                oID2 = string.Empty;
                oID3 = string.Empty;
                oID4 = string.Empty;
                oID5 = string.Empty;
                return false;
            }
            
        }
        /// <summary>
        /// 通过托号、产品序列号校验IMEI
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iIMEI"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool SetIMEIInfo(string iSN,string iIMEI,out string oErrMessage)
        {
            try
            {
                oErrMessage = string.Empty;
                if (string.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }
                // Both SN and IMEI are required after Trim. A null value throws at Trim and is
                // reported by the catch.
                if (string.IsNullOrEmpty(iIMEI.Trim()))
                {
                    oErrMessage = "IMEI_Is_Empty";
                    return false;
                }
                string strTSN = GetTSN(iSN.Trim().ToUpper());
                object objIsSimulationReport = new MaterialFacade(DataProvider).GetLastSimulationReport(strTSN);
                if (objIsSimulationReport == null)
                {
                    oErrMessage = "SN2SimulationReport_Not_Exist";
                    DisposeConn();
                    return false;
                }
                SimulationReport objSimulationReport = objIsSimulationReport as SimulationReport;  
                MOFacade MoFacade = new MOFacade(DataProvider);
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                // The record must match the MO, this TSN and the given IMEI together, so only a
                // number already reserved for this card can be confirmed. A record that matches is
                // set to USED whatever its status was, and its SN is rewritten with the scanned
                // value.
                object objMO2IMEI = MoFacade.GetMO2IMEI(objSimulationReport.MOCode, strTSN, iIMEI.Trim().ToUpper());
                if (objMO2IMEI == null)
                {
                    oErrMessage = "SN_Has_No_Data_In_MO2IMEI";
                    DisposeConn();
                    return false;
                }
                else
                {
                    try
                    {
                        MO2IMEI ThisMO2IMEI = objMO2IMEI as MO2IMEI;
                        ThisMO2IMEI.Status = "USED";
                        ThisMO2IMEI.MUser = "DLL";
                        ThisMO2IMEI.Mdate = dbDateTime.DBDate;
                        ThisMO2IMEI.Mtime = dbDateTime.DBTime; 
                        ThisMO2IMEI.SN = iSN.Trim().ToUpper();
                        MoFacade.UpdateMO2IMEI(ThisMO2IMEI);
                    }
                    catch
                    {
                        oErrMessage = "MO2IMEI_Fail";
                        DisposeConn();
                        return false;
                    }
                }
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                return false;
            }
        }
        /// <summary>
        /// 通过托号获取MAC和BT和IMEI和NC
        /// </summary>
        /// <param name="iSN"></param>
        /// <returns></returns>
        public bool GetMobileAllInfo(string iSN, out string oWIFI, out string oBT,out string oCode1,out string oCode2,out string oCode3,
                                out string oIMEI1,out string oIMEI2,out string oMEID,out string oNetCode,out string oPSN,out string oID1,
                                out string oID2,out string oID3,out string oID4,out string oID5,out string oErrMessage)
        {
            try
            {
                // All fifteen outputs and the error text start empty. Fields whose record is
                // missing or still reserved keep these empty values in the result.
                oWIFI = string.Empty;
                oBT = string.Empty;
                oCode1 = string.Empty;
                oCode2 = string.Empty;
                oCode3 = string.Empty;
                oIMEI1 = string.Empty;
                oIMEI2 = string.Empty;
                oMEID = string.Empty;
                oNetCode = string.Empty;
                oPSN = string.Empty;
                oID1 = string.Empty;
                oID2 = string.Empty;
                oID3 = string.Empty;
                oID4 = string.Empty;
                oID5 = string.Empty;
                oErrMessage = string.Empty;

                if (string.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }
                
                string strTSN = GetTSN(iSN.Trim().ToUpper());
                object objIsSimulationReport = new MaterialFacade(DataProvider).GetLastSimulationReport(strTSN);
                if (objIsSimulationReport == null)
                {
                    oErrMessage = "SN2SimulationReport_Not_Exist";
                    DisposeConn();
                    return false;
                }
                SimulationReport lastsimulationReport = objIsSimulationReport as SimulationReport;
                
                MOFacade MoFacade = new MOFacade(DataProvider);
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                #region BT/WIFI
                // This method only reads; no record is created or changed. The IMEI record is
                // fetched by MO and TSN with the "RELEASE" argument, the same lookup that mode 1
                // of GetMEIOrNetCodeRange uses.
                object objMO2IMEIByTSN = MoFacade.GetMO2IMEIByMOCodeAndStatusAndTsn(lastsimulationReport.MOCode, strTSN, "RELEASE");

                // The address record is found by the scanned SN through the serial lookup, not
                // through the report's MO.
                object objMO2MacBTBySerial = MoFacade.GetMO2MacBTBySerial(iSN.Trim().ToUpper());
                if (objMO2MacBTBySerial != null)
                {
                    MO2MacBT ThisMO2MacBT = objMO2MacBTBySerial as MO2MacBT;

                    // A record still in APPOINTMENT gives empty values, so only records past the
                    // reservation step report their addresses. With no record at all, the fields
                    // stay empty as well.
                    oWIFI = ThisMO2MacBT.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2MacBT.Mac;                    
                    oBT = ThisMO2MacBT.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2MacBT.BT;
                    oCode1 = ThisMO2MacBT.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2MacBT.Code1;
                    oCode2 = ThisMO2MacBT.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2MacBT.Code2;
                    oCode3 = ThisMO2MacBT.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2MacBT.Code3;
                }             
                #endregion

                #region IMEI/NC
                if (objMO2IMEIByTSN != null)
                {
                     MO2IMEI ThisMO2IMEI = objMO2IMEIByTSN as MO2IMEI;                    

                    // The same rule applies to the IMEI record: APPOINTMENT hides all ten values,
                    // and any other status returns them as stored.
                    oIMEI1 = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.IMEI1;
                    oIMEI2 = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.IMEI2;
                    oMEID = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.MEID;
                    oNetCode = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.NetCode;
                    oPSN = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.Psn;
                    oID1 = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.ID1;
                    oID2 = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.ID2;
                    oID3 = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.ID3;
                    oID4 = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.ID4;
                    oID5 = ThisMO2IMEI.Status.Equals("APPOINTMENT") ? string.Empty : ThisMO2IMEI.ID5;
                    oErrMessage = string.Empty;

                }
                #endregion

                // Returns true even when neither record exists. Callers must check the values
                // themselves, not only the result.
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();

                oWIFI = string.Empty;
                oBT = string.Empty;
                oCode1 = string.Empty;
                oCode2 = string.Empty;
                oCode3 = string.Empty;
                oIMEI1 = string.Empty;
                oIMEI2 = string.Empty;
                oMEID = string.Empty;
                oNetCode = string.Empty;
                oPSN = string.Empty;
                oID1 = string.Empty;
                oID2 = string.Empty;
                oID3 = string.Empty;
                oID4 = string.Empty;
                oID5 = string.Empty;
                return false;
            }
        }
        /// <summary>
        /// 过完站打印
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iOperator"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool SetPrintRecord(string iSN, string iOperator, out string oErrMessage)
        {
            try
            {
                oErrMessage = string.Empty;
                if (string.IsNullOrEmpty(iSN.Trim()))
                {
                    oErrMessage = "SN_Is_Empty";
                    return false;
                }

                if (string.IsNullOrEmpty(iOperator.Trim()))
                {
                    oErrMessage = "Operator_Is_Empty";
                    return false;
                }

                // The code from GetTSN is stored as the print record's Rcard, and the MO comes
                // from the latest report for that code.
                string strTSN = GetTSN(iSN.Trim().ToUpper());

                object objIsSimulationReport = new MaterialFacade(DataProvider).GetLastSimulationReport(strTSN);
                if (objIsSimulationReport == null)
                {
                    oErrMessage = "SN2SimulationReport_Not_Exist";
                    DisposeConn();
                    return false;
                }
                SimulationReport objSimulationReport = objIsSimulationReport as SimulationReport;
                MOFacade MoFacade = new MOFacade(DataProvider);
                // Adds one print record per call, with type PRINTPSN, model NORMAL, quantity 1,
                // resource code DLL and the upper-cased operator as maintain user. Nothing checks
                // for an earlier record, so each call adds another row.
                PrintRecord liPrintRecord = new PrintRecord();
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                liPrintRecord.PrintType = "PRINTPSN";
                liPrintRecord.MoCode = objSimulationReport.MOCode;
                liPrintRecord.Rcard = strTSN;
                liPrintRecord.MaintainUser = iOperator.Trim().ToUpper();
                liPrintRecord.MaintainDate = dbDateTime.DBDate;
                liPrintRecord.MaintainTime = dbDateTime.DBTime;
                liPrintRecord.PrintModel="NORMAL";
                liPrintRecord.Qty = 1;
                liPrintRecord.ResCode = "DLL";
                try
                {
                    MoFacade.AddPrintRecord(liPrintRecord);
                }
                catch
                {
                    oErrMessage = "PrintRecord_Fail";
                    DisposeConn();
                    return false;
                }
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                return false;
            }
        }
        /// <summary>
        /// 总成测试资料回传
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iResult"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool SetMobileData(string iSN,string iResCode,string iOperator,string iResult,string iErrCode,out string oErrMessage)
        {
            try
            {
                // For NG, ErrorDesc keeps the caller's original error code. iErrCode is
                // overwritten below with the configured fixed code, and ErrorDesc is what the NG
                // action receives as its description.
                string ErrorDesc = string.Empty;
                bool result = true;
                actionCheckStatus = new ActionCheckStatus();
                Messages messages = new Messages();
                OleExec olDB = new OleExec(DataProvider);
                BaseModelFacade baseMaintain = new BaseModelFacade(DataProvider);
                MOFacade MoFacade = new MOFacade(DataProvider);
                ItemFacade itemFacade = new ItemFacade(DataProvider);
                string _iMEI = string.Empty;
                int liRunningcardSequence = 0;
                oErrMessage = string.Empty;
                // strOPActivity stays empty unless the route lookup succeeds. Every index into it
                // below is guarded by result, either directly or through an earlier return.
                bool isMerge=false;
                string strOPActivity = string.Empty;
                string ThisResCodeOPCode = string.Empty;

                #region 校验数据
                // Unlike most methods here, input failures in this method also call DisposeConn.
                // Inputs are checked with CleanString rather than Trim.
                if (string.IsNullOrEmpty(FunLib.CleanString(iSN)))
                {
                    oErrMessage = "SN_Is_Empty";
                    DisposeConn();
                    return false;
                }

                if (string.IsNullOrEmpty(FunLib.CleanString(iResult)))
                {
                    oErrMessage = "Result_Is_Empty";
                    DisposeConn();
                    return false;
                }

                // The result must equal OK or NG after cleaning and upper-casing, so "ok" and "Ng"
                // are accepted.
                if (!FunLib.CleanString(iResult).ToUpper().Equals("OK") && !FunLib.CleanString(iResult).ToUpper().Equals("NG"))
                {
                    oErrMessage = "Result_Not_Equals_OK_Or_NG";
                    DisposeConn();
                    return false;
                }
                if (string.IsNullOrEmpty(FunLib.CleanString(iOperator)))
                {
                    oErrMessage = "Operator_Is_Empty";
                    DisposeConn();
                    return false;
                }
                if (string.IsNullOrEmpty(FunLib.CleanString(iResCode)))
                {
                    oErrMessage = "ResCode_Is_Empty";
                    DisposeConn();
                    return false;
                }
               
                object objResource = baseMaintain.GetResource(FunLib.CleanString(iResCode).ToUpper());

                if (objResource == null)
                {
                    oErrMessage = "ResCode_Is_Not_Exists_IN_MES";
                    DisposeConn();
                    return false;
                }
                // As in CheckRoutePassed, the resource's organisation replaces the global
                // organisation list before any action runs, and a resource without an organisation
                // fails the call.
                object objOrganization = baseMaintain.GetOrg(((SydaDor.eMES.Domain.BaseSetting.Resource)objResource).OrganizationID);
                if (objOrganization != null)
                {
                    GlobalVariables.CurrentOrganizations.Clear();
                    GlobalVariables.CurrentOrganizations.Add((SydaDor.eMES.Domain.BaseSetting.Organization)objOrganization);
                }
                else
                {
                    oErrMessage = "No_Organization_Of_The_Resource";
                    DisposeConn();
                    return false;
                }
                // For NG, the caller's code only has to be non-empty. It is saved in ErrorDesc and
                // then replaced by the DLL/FIXEDERRORCODE parameter, so every NG posted through
                // this overload uses the configured code or codes. A missing parameter fails the
                // call.
                if (FunLib.CleanString(iResult.ToUpper()).Equals("NG"))
                {

                    if (string.IsNullOrEmpty(FunLib.CleanString(iErrCode)))
                    {
                        oErrMessage = "ErrCode_Is_Empty";
                        DisposeConn();
                        return false;
                    }

                    string fixed_NGCode = new SystemSettingFacade(DataProvider).GetParameterAlias("DLL", "FIXEDERRORCODE");
                    if (string.IsNullOrEmpty(fixed_NGCode))
                    {
                        oErrMessage = "ParamterGroup[DLL]_ParamterCode[FIXEDERRORCODE]_Not_Exist_FixedErrorCode";
                        DisposeConn();
                        return false;
                    }
                    ErrorDesc = iErrCode;
                    iErrCode = FunLib.CleanString(fixed_NGCode).ToUpper();

                    //检查不良代码
                    TSModelFacade tsModelFacade = new TSModelFacade(DataProvider);
                    // The fixed parameter may hold several comma-separated codes. Empty pieces,
                    // such as the one after a trailing comma, are skipped, and every other piece
                    // must exist as an error code.
                    foreach (string item in iErrCode.Trim().Split(','))
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            if (tsModelFacade.GetErrorCode(FunLib.CleanString(item.ToUpper())) == null)
                            {
                                oErrMessage = "ErrCode_Is_Not_Exists_IN_MES";
                                DisposeConn();
                                return false;
                            }                            
                        }
                    }
                }

                // tSN from GetSN is the key for every later GetIDInfo call. The first read's first
                // value is taken as the ProductInfo, and a null LastSimulation means the card has
                // no record.
                string tSN = GetSN(FunLib.CleanString(iSN.ToUpper()));
                ActionOnLineHelper OnLineHelper = new ActionOnLineHelper(DataProvider);
                messages = OnLineHelper.GetIDInfo(tSN);
                ProductInfo productInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                if (productInfo.LastSimulation == null)
                {
                    oErrMessage = "SN_NO_Simulation_Records";
                    DisposeConn();
                    return false;
                }

                //检查NG代码在MES中是否存在
                object[] _ngErrorCodes = null;
                // For NG, each distinct code must belong to an error code group for the product's
                // model. GetErrorInfor returns the code and group pairs that the NG action
                // receives.
                if (FunLib.CleanString(iResult.ToUpper()).Equals("NG"))
                {
                    string _ModelCode = productInfo.LastSimulation.ModelCode;
                    bool _result = false;
                    _ngErrorCodes = GetErrorInfor(FunLib.CleanString(iErrCode).ToUpper(), _ModelCode, out _result);
                    if (!_result && _ngErrorCodes == null)
                    {
                        oErrMessage = "ErrorCodeGroup_Is_Not_Exist_IN_MES";
                        DisposeConn();
                        return false;
                    }
                }

                // The resource must map to an operation. Its code is used both for the route
                // lookup and for the repeat-OK check.
                object objresource = baseMaintain.GetOperationByResource(FunLib.CleanString(iResCode).ToUpper());
                if (objresource == null)
                {
                    oErrMessage = "ResCode_And_OPCode_Not_ Related ";
                    DisposeConn();
                    return false;
                }
                ThisResCodeOPCode = (objresource as Operation2Resource).OPCode;
                #endregion

                // Route control decides the path. result is true only when the item and route
                // contain this operation with a non-empty OPControl. A thrown lookup is treated
                // like a missing mapping, not as an error.
                try
                {
                    object objTraveler = itemFacade.GetItemRoute2Operation(productInfo.LastSimulation.ItemCode.ToUpper(),
                        productInfo.LastSimulation.RouteCode.ToUpper(), ThisResCodeOPCode);

                    if (objTraveler != null && !string.IsNullOrEmpty((objTraveler as SydaDor.eMES.Domain.MOModel.ItemRoute2OP).OPControl))
                    {
                        strOPActivity = (objTraveler as SydaDor.eMES.Domain.MOModel.ItemRoute2OP).OPControl;
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }

                //做上转换后需判断当前工序与resource对应工序是一致的，代表工序是正确的
                if (result)
                {
                    // With the ID-translate flag and the testing flag both set, the card is
                    // converted (CONVERT) and then GOOD or NG is posted, all inside one
                    // transaction begun further down.
                    if (strOPActivity[1].Equals('1'))  //IsIDTranslate
                    {
                        if (strOPActivity[2].Equals('1')) //testing
                        {
                            if (productInfo.LastSimulation == null)
                            {
                                oErrMessage = "SN_NO_Simulation_Records";
                                DisposeConn();
                                return false;
                            }
                            bool bMerge = false;
                            string HisMo = "";
                            string StnMo = "";
                            // messages still holds the first GetIDInfo result, the same data
                            // productInfo came from. HisMo and StnMo below are both read from that
                            // one record, so the merge comparison compares a code with itself.
                            if (((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation != null)
                            {
                                // The card's IMEI1 is found by MO and tSN, and having no IMEI
                                // fails the call. If a WIP transfer already exists for that IMEI
                                // in the MO, its translate card must be tSN, so an IMEI already
                                // converted onto another card is refused.
                                object objIMEI = MoFacade.GetIMEIByMoCodeAndTSN(((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode, tSN);
                                if (objIMEI != null)
                                {
                                    _iMEI = (objIMEI as MO2IMEI).IMEI1;
                                    object objTransfer = olDB.GetOnWIPCardTransferBy(_iMEI, ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode);
                                    if (objTransfer != null)
                                    {
                                        if (!(objTransfer as OnWIPCardTransfer).TranslateCard.Equals(tSN))
                                        {
                                            oErrMessage = "IMEI_And_TSN_Relationship_Does_Not_Exist";
                                            DisposeConn();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    oErrMessage = "IMEI_And_SN_Relationship_Does_Not_Exist";
                                    DisposeConn();
                                    return false;
                                }
                                HisMo = productInfo.LastSimulation.MOCode;
                                StnMo = ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode;
                                if (string.Compare(HisMo, StnMo, true) == 0)
                                {
                                    bMerge = true;
                                }
                                else
                                {
                                    bMerge = false;
                                }
                                // The card sequence from the same record is cast to int and passed
                                // to the conversion arguments together with the IMEI and the merge
                                // flag.
                                liRunningcardSequence = (int)((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.RunningCardSequence;
                            }
                            
                            //创建OnWIPTransfer
                            olDB.CreateNewOnWIPCardTransfer();
                            // If the record has no next operation or no next route, the current
                            // operation and route are copied in. This edits the in-memory
                            // productInfo that the conversion arguments refer to.
                            if (string.IsNullOrEmpty(productInfo.LastSimulation.NextOPCode) || string.IsNullOrEmpty(productInfo.LastSimulation.NextRouteCode))
                            {
                                productInfo.LastSimulation.NextOPCode = productInfo.LastSimulation.OPCode;
                                productInfo.LastSimulation.NextRouteCode = productInfo.LastSimulation.RouteCode;

                            }
                            // Holds the status from before conversion. After the product is
                            // re-read, the GOOD or NG action is given this earlier status rather
                            // than the one the conversion wrote.
                            string tempStatus = productInfo.LastSimulation.ProductStatus;
                            //参考ConvertCard
                            ConvertCardActionEventArgs tempData = new ConvertCardActionEventArgs("CONVERT",
                                productInfo.LastSimulation.RunningCard,
                                productInfo.LastSimulation.RunningCard,
                                iOperator.ToUpper(),
                                iResCode.ToUpper(),
                                productInfo,
                                _iMEI.ToUpper(),
                                "idmergetype_idmerge",
                                bMerge,
                                liRunningcardSequence,
                                true
                                );
                            // The card is re-read before the transaction. If that read fails, no
                            // transaction is begun, and the error is taken from the messages in
                            // the else branch below.
                            messages = OnLineHelper.GetIDInfo(tSN);
                            try
                            {
                                if (messages.IsSuccess())
                                {
                                    DataProvider.BeginTransaction();
                                    //IDMERGE ，DLL 做过NG 不能在提交OK资料问题的处理
                                    if (productInfo.LastSimulation.OPCode == ThisResCodeOPCode&&
                                        FunLib.CleanString(iResult.ToUpper()).Equals("OK") &&
                                        productInfo.LastSimulation.ProductStatus.Equals("GOOD"))
                                    {
                                        // An OK for a card whose last record is already GOOD at
                                        // this resource's operation is refused as a repeat. For
                                        // example, sending OK twice to one station fails the
                                        // second time, while an earlier NG there does not block
                                        // OK.
                                        oErrMessage = ("CS_RepeatCollect_OnOneOP  CS_Param_ID :") + tSN;
                                        DataProvider.RollbackTransaction();
                                        DisposeConn();
                                        return false;
                                    }

                                    // CONVERT runs inside the transaction. Its messages are
                                    // appended to the GetIDInfo messages, so the action's own
                                    // error, if any, sits at index 1 while index 0 holds the read.
                                    IAction iAction = new ActionFactory(DataProvider).CreateAction("CONVERT");
                                    messages.AddMessages(iAction.Execute(tempData));
                                    if (!messages.IsSuccess())
                                    {
                                        DataProvider.RollbackTransaction();
                                        if (messages.Objects(0) != null)
                                        {
                                            try
                                            {
                                                // Error selection: message 1 is preferred when it
                                                // has a body or an exception, using the body if
                                                // non-empty and otherwise the exception text.
                                                // Otherwise message 0 is used the same way. If
                                                // reading message 1 throws, the catch uses message
                                                // 0's exception text.
                                                if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                                {
                                                    if (messages.Objects(1).Body == string.Empty)
                                                    {
                                                        oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                    }
                                                    else
                                                    {
                                                        oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                    }
                                                    DisposeConn();
                                                    return false;
                                                }
                                                if (messages.Objects(0).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            catch (Exception)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                DisposeConn();
                                                return false;
                                            }
                                        }
                                    }
                                    // OK after conversion: the product is read again so GOOD runs
                                    // on the converted state, with the status from before
                                    // conversion put back on it.
                                    if (FunLib.CleanString(iResult).ToUpper().Equals("OK"))
                                    {
                                        //OK CHECK&GOOD
                                        messages = OnLineHelper.GetIDInfo(tSN);
                                        productInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                                        if (productInfo.LastSimulation == null)
                                        {
                                            oErrMessage = "SN_NO_Simulation_Records";
                                            DataProvider.RollbackTransaction();
                                            DisposeConn();
                                            return false;
                                        }
                                        else
                                        {
                                            messages = OnLineHelper.GetIDInfo(tSN);
                                            // The status object carries the same re-read
                                            // ProductInfo that the GOOD arguments carry.
                                            actionCheckStatus.ProductInfo = productInfo;
                                            IAction iActionGood = new ActionFactory(DataProvider).CreateAction("GOOD");
                                            productInfo.LastSimulation.ProductStatus = tempStatus;
                                            // GOOD is run through IActionWithStatus so it receives
                                            // actionCheckStatus. If the created action does not
                                            // implement that interface, the cast throws and the
                                            // surrounding catch rolls back.
                                            messages.AddMessages(((IActionWithStatus)iActionGood).Execute(
                                            new ActionEventArgs("GOOD", tSN, FunLib.CleanString(iOperator.ToUpper()), FunLib.CleanString(iResCode.ToUpper()), productInfo), actionCheckStatus));
                                            if (messages.IsSuccess())
                                            {
                                                // This commit covers both CONVERT and GOOD. Every
                                                // failure before it rolls back both together.
                                                DataProvider.CommitTransaction();
                                                DisposeConn();
                                                return true;
                                            }
                                            else
                                            {
                                                DataProvider.RollbackTransaction();
                                                if (messages.Objects(0) != null)
                                                {
                                                    try
                                                    {
                                                        if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                                        {
                                                            if (messages.Objects(1).Body == string.Empty)
                                                            {
                                                                oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                            }
                                                            else
                                                            {
                                                                oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                            }
                                                            DisposeConn();
                                                            return false;
                                                        }
                                                        if (messages.Objects(0).Body == string.Empty)
                                                        {
                                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                        }
                                                        else
                                                        {
                                                            oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                                        }
                                                        DisposeConn();
                                                        return false;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                        DisposeConn();
                                                        return false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (FunLib.CleanString(iResult).ToUpper().Equals("NG"))
                                    {
                                        //NG
                                        OnLineHelper = new ActionOnLineHelper(DataProvider);
                                        // NG after conversion: a new helper re-reads the product.
                                        // That fresh ProductInfo, with the earlier status
                                        // restored, is passed to SMTNG together with the error
                                        // code groups and ErrorDesc.
                                        messages = OnLineHelper.GetIDInfo(tSN);
                                        ProductInfo ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                                        ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                                        if (ngProductInfo.LastSimulation == null)
                                        {
                                            oErrMessage = "SN_NO_Simulation_Records";
                                            DataProvider.RollbackTransaction();
                                            DisposeConn();
                                            return false;
                                        }
                                        else
                                        {
                                            messages = OnLineHelper.GetIDInfo(tSN);
                                            // The NG result is posted through the SMTNG action
                                            // with TSActionEventArgs. Its null argument and the
                                            // group pairs are passed exactly as built above.
                                            IAction iActionNG = new ActionFactory(DataProvider).CreateAction("SMTNG");
                                            ngProductInfo.LastSimulation.ProductStatus = tempStatus;
                                            messages.AddMessages(iActionNG.Execute(new TSActionEventArgs("NG",
                                                        tSN, FunLib.CleanString(iOperator.ToUpper()),
                                                        FunLib.CleanString(iResCode.ToUpper()), ngProductInfo, _ngErrorCodes, null, ErrorDesc)));
                                            if (messages.IsSuccess())
                                            {
                                                DataProvider.CommitTransaction();
                                                DisposeConn();
                                                return true;
                                            }
                                            else
                                            {
                                                DataProvider.RollbackTransaction();
                                                if (messages.Objects(0) != null)
                                                {
                                                    try
                                                    {
                                                        if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                                        {
                                                            if (messages.Objects(1).Body == string.Empty)
                                                            {
                                                                oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                            }
                                                            else
                                                            {
                                                                oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                            }
                                                            DisposeConn();
                                                            return false;
                                                        }
                                                        if (messages.Objects(0).Body == string.Empty)
                                                        {
                                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                        }
                                                        else
                                                        {
                                                            oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                                        }
                                                        DisposeConn();
                                                        return false;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                        DisposeConn();
                                                        return false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The re-read before conversion failed. No transaction was
                                    // begun, so errors are reported without a rollback.
                                    if (messages.Objects(0) != null)
                                    {
                                        try
                                        {
                                            if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                            {
                                                if (messages.Objects(1).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            if (messages.Objects(0).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        catch (Exception)
                                        {
                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            DisposeConn();
                                            return false;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the convert-and-post block rolls back and
                                // returns the raw exception message, without the '$' clean-up used
                                // elsewhere.
                                DataProvider.RollbackTransaction();
                                oErrMessage = ex.Message;
                                DisposeConn();
                                return false;
                            }
                        }                      
                    }
                    // Reached when the route has this operation and the combined block did not
                    // return. If neither flag is set, the call fails here, before any action runs.
                    if (strOPActivity[1] != '1' && strOPActivity[2] != '1')
                    {
                        oErrMessage = "OPCode_Not_Equals_IDTranslate_Or_Testing";
                        DisposeConn();
                        return false;
                    }
                    // Testing flag set: the card is converted in its own transaction, which
                    // commits before GOOD or NG is posted. A later GOOD or NG failure therefore
                    // leaves the conversion in place.
                    if (strOPActivity[2].Equals('1'))
                    {
                        if (productInfo.LastSimulation == null)
                        {
                            oErrMessage = "SN_NO_Simulation_Records";
                            DisposeConn();
                            return false;
                        }
                        // The same IMEI and transfer checks as in the combined block, reading the
                        // record cached in messages. isMerge is set from the same pair of MO
                        // codes.
                        if (((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation != null)
                        {
                            object objIMEI = MoFacade.GetIMEIByMoCodeAndTSN(((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode, tSN);
                            if (objIMEI != null)
                            {
                                _iMEI = (objIMEI as MO2IMEI).IMEI1;
                                object objTransfer = olDB.GetOnWIPCardTransferBy(_iMEI, ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode);
                                if (objTransfer != null)
                                {
                                    if (!(objTransfer as OnWIPCardTransfer).TranslateCard.Equals(tSN))
                                    {
                                        oErrMessage = "IMEI_And_TSN_Relationship_Does_Not_Exist";
                                        DisposeConn();
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                oErrMessage = "IMEI_And_SN_Relationship_Does_Not_Exist";
                                DisposeConn();
                                return false;
                            }
                            string HisMo = productInfo.LastSimulation.MOCode;
                            string StnMo = ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode;
                            if (string.Compare(HisMo, StnMo, true) == 0)
                            {
                                // isMerge is true when the history work order and the current one
                                // are equal ignoring case. It is passed as the merge flag of the
                                // conversion.
                                isMerge = true;
                            }
                            else
                            {
                                isMerge = false;
                            }

                            liRunningcardSequence = (int)((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.RunningCardSequence;
                        }
                        //创建OnWIPTransfer
                        olDB.CreateNewOnWIPCardTransfer();

                        // Operator and resource are cleaned and upper-cased here. The IMEI is
                        // passed as read, without the ToUpper used in the combined block.
                        ConvertCardActionEventArgs tempData = new ConvertCardActionEventArgs("CONVERT",
                                productInfo.LastSimulation.RunningCard,
                                productInfo.LastSimulation.RunningCard,
                                FunLib.CleanString(iOperator.ToUpper()),//作业员
                                FunLib.CleanString(iResCode.ToUpper()),//资源代码
                                productInfo,//产品信息
                                _iMEI,
                                "idmergetype_idmerge",
                                isMerge,
                                liRunningcardSequence,
                                true);
                        //重新载入.会自动执行转站,否:则抛异常.
                        messages = OnLineHelper.GetIDInfo(tSN);
                        // A successful re-read gates the conversion. The repeat-OK check of the
                        // combined block is not made on this path.
                        if (messages.IsSuccess())
                        {
                            // The transaction covers CONVERT alone and is committed as soon as
                            // CONVERT succeeds, before the GOOD or NG step.
                            DataProvider.BeginTransaction();
                            try
                            {
                                IAction iAction = new ActionFactory(DataProvider).CreateAction("CONVERT");
                                messages.AddMessages(iAction.Execute(tempData));
                                if (!messages.IsSuccess())
                                {
                                    DataProvider.RollbackTransaction();
                                    if (messages.Objects(0) != null)
                                    {
                                        try
                                        {
                                            if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                            {
                                                if (messages.Objects(1).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            if (messages.Objects(0).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        catch (Exception)
                                        {
                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            DisposeConn();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    DataProvider.CommitTransaction();
                                }
                            }
                            catch (Exception)
                            {
                                DataProvider.RollbackTransaction();
                                if (messages.Objects(0) != null)
                                {
                                    try
                                    {
                                        if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                        {
                                            if (messages.Objects(1).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        if (messages.Objects(0).Body == string.Empty)
                                        {
                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        }
                                        else
                                        {
                                            oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                        }
                                        DisposeConn();
                                        return false;
                                    }
                                    catch (Exception)
                                    {
                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        DisposeConn();
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (messages.Objects(0) != null)
                            {
                                try
                                {
                                    if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                    {
                                        if (messages.Objects(1).Body == string.Empty)
                                        {
                                            oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        }
                                        else
                                        {
                                            oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                        }
                                        DisposeConn();
                                        return false;
                                    }
                                    if (messages.Objects(0).Body == string.Empty)
                                    {
                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                    }
                                    else
                                    {
                                        oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                    }
                                    DisposeConn();
                                    return false;
                                }
                                catch (Exception)
                                {
                                    oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                    DisposeConn();
                                    return false;
                                }
                            }
                        }
                    }
                }
                // The plain path runs when no route control was found, or when the ID-translate or
                // the testing flag is set. It posts GOOD or SMTNG on the current card in its own
                // transaction.
                if (!result || strOPActivity[1].Equals('1') || strOPActivity[2].Equals('1')) //work assign
                {
                    // OK: the transaction starts before the null check so that early exit can roll
                    // it back. GOOD is given productInfo from the initial read, and the GetIDInfo
                    // call only supplies the list that the action's messages are appended to.
                    if (FunLib.CleanString(iResult).ToUpper().Equals("OK"))
                    {
                        //OK CHECK&GOOD
                        DataProvider.BeginTransaction();
                        try
                        {
                            if (productInfo.LastSimulation == null)
                            {
                                oErrMessage = "SN_NO_Simulation_Records";
                                DataProvider.RollbackTransaction();
                                DisposeConn();
                                return false;
                            }
                            else
                            {
                                messages = OnLineHelper.GetIDInfo(tSN);
                                actionCheckStatus.ProductInfo = productInfo;
                                IAction iActionGood = new ActionFactory(DataProvider).CreateAction("GOOD");
                                messages.AddMessages(((IActionWithStatus)iActionGood).Execute(
                                new ActionEventArgs("GOOD", tSN, FunLib.CleanString(iOperator.ToUpper()), FunLib.CleanString(iResCode.ToUpper()), productInfo), actionCheckStatus));
                                if (messages.IsSuccess())
                                {
                                    DataProvider.CommitTransaction();
                                    DisposeConn();
                                    return true;
                                }
                                else
                                {
                                    DataProvider.RollbackTransaction();
                                    if (messages.Objects(0) != null)
                                    {
                                        try
                                        {
                                            if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                            {
                                                if (messages.Objects(1).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            if (messages.Objects(0).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        catch (Exception)
                                        {
                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            DisposeConn();
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataProvider.RollbackTransaction();
                            oErrMessage = ex.Message;
                            DisposeConn();
                            return false;
                        }
                    }
                    // NG re-reads the product and passes that fresh ProductInfo to SMTNG, together
                    // with the group pairs and ErrorDesc. Unlike the OK branch, no earlier status
                    // is restored here.
                    if (FunLib.CleanString(iResult).ToUpper().Equals("NG"))
                    {
                        //NG
                        try
                        {
                            DataProvider.BeginTransaction();
                            messages = OnLineHelper.GetIDInfo(tSN);
                            ProductInfo ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                            ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                            if (ngProductInfo.LastSimulation == null)
                            {
                                oErrMessage = "SN_NO_Simulation_Records";
                                DataProvider.RollbackTransaction();
                                DisposeConn();
                                return false;
                            }
                            else
                            {
                                messages = OnLineHelper.GetIDInfo(tSN);
                                IAction iActionNG = new ActionFactory(DataProvider).CreateAction("SMTNG");
                                messages.AddMessages(iActionNG.Execute(new TSActionEventArgs("NG",
                                            tSN, FunLib.CleanString(iOperator.ToUpper()),
                                            FunLib.CleanString(iResCode.ToUpper()), ngProductInfo, _ngErrorCodes, null, ErrorDesc)));
                                if (messages.IsSuccess())
                                {
                                    DataProvider.CommitTransaction();
                                    DisposeConn();
                                    return true;
                                }
                                else
                                {
                                    DataProvider.RollbackTransaction();
                                    if (messages.Objects(0) != null)
                                    {
                                        try
                                        {
                                            if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                            {
                                                if (messages.Objects(1).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            if (messages.Objects(0).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        catch (Exception)
                                        {

                                            // In this fallback, the catch chooses between message
                                            // 0's body and its exception text, instead of using
                                            // the exception text alone as the other fallbacks do.
                                            if (messages.Objects(0).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataProvider.RollbackTransaction();
                            oErrMessage = ex.Message;
                            DisposeConn();
                            return false;
                        }
                    }
                }
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions not handled by an inner block end up here, such as a cast of
                // GetIDInfo data or an index into OPControl. The message is returned with '$'
                // replaced and trimmed.
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                return false;
            }
        }

        /// <summary>
        /// 总成测试资料回传(带不良备注)
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iResCode"></param>
        /// <param name="iOperator"></param>
        /// <param name="iResult"></param>
        /// <param name="iErrCode"></param>
        /// <param name="iTSMemo"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        public bool SetMobileData(string iSN, string iResCode, string iOperator, string iResult, string iErrCode, string iTSMemo, out string oErrMessage)
        {
            try
            {
                // Same flow as the five-argument overload, with two differences. The caller's
                // error codes are checked and used as given, instead of being replaced by the
                // DLL/FIXEDERRORCODE parameter. iTSMemo, rather than the raw code, is passed to
                // the NG action as its description.
                bool result = true;
                actionCheckStatus = new ActionCheckStatus();
                Messages messages = new Messages();
                OleExec olDB = new OleExec(DataProvider);
                BaseModelFacade baseMaintain = new BaseModelFacade(DataProvider);
                MOFacade MoFacade = new MOFacade(DataProvider);
                ItemFacade itemFacade = new ItemFacade(DataProvider);
                string _iMEI = string.Empty;
                int liRunningcardSequence = 0;
                oErrMessage = string.Empty;
                bool isMerge = false;
                object[] _ngErrorCodes = null;
                string ThisResCodeOPCode = string.Empty;
                string strOPActivity = string.Empty;

                #region 校验数据
                if (string.IsNullOrEmpty(FunLib.CleanString(iSN)))
                {
                    oErrMessage = "SN_Is_Empty";
                    DisposeConn();
                    return false;
                }

                if (string.IsNullOrEmpty(FunLib.CleanString(iResult)))
                {
                    oErrMessage = "Result_Is_Empty";
                    DisposeConn();
                    return false;
                }

                if (!FunLib.CleanString(iResult).ToUpper().Equals("OK") && !FunLib.CleanString(iResult).ToUpper().Equals("NG"))
                {
                    oErrMessage = "Result_Not_Equals_OK_Or_NG";
                    DisposeConn();
                    return false;
                }
                if (string.IsNullOrEmpty(FunLib.CleanString(iOperator)))
                {
                    oErrMessage = "Operator_Is_Empty";
                    DisposeConn();
                    return false;
                }
                // The memo is optional. A null or empty memo is passed on unchanged, and any other
                // memo is trimmed and cleaned before use.
                if (!string.IsNullOrEmpty(iTSMemo))
                {
                    iTSMemo = FunLib.CleanString(iTSMemo.Trim());
                }
                if (string.IsNullOrEmpty(FunLib.CleanString(iResCode)))
                {
                    oErrMessage = "ResCode_Is_Empty";
                    DisposeConn();
                    return false;
                }

                object objResource = baseMaintain.GetResource(FunLib.CleanString(iResCode).ToUpper());
                if (objResource == null)
                {
                    oErrMessage = "ResCode_Is_Not_Exists_IN_MES";
                    DisposeConn();
                    return false;
                }
                object objOrganization = baseMaintain.GetOrg(((SydaDor.eMES.Domain.BaseSetting.Resource)objResource).OrganizationID);
                if (objOrganization != null)
                {
                    GlobalVariables.CurrentOrganizations.Clear();
                    GlobalVariables.CurrentOrganizations.Add((SydaDor.eMES.Domain.BaseSetting.Organization)objOrganization);
                }
                else
                {
                    oErrMessage = "No_Organization_Of_The_Resource";
                    DisposeConn();
                    return false;
                }
                if (FunLib.CleanString(iResult.ToUpper()).Equals("NG"))
                {
                    if (string.IsNullOrEmpty(FunLib.CleanString(iErrCode)))
                    {
                        oErrMessage = "ErrCode_Is_Empty";
                        DisposeConn();
                        return false;
                    }

                    //检查不良代码
                    TSModelFacade tsModelFacade = new TSModelFacade(DataProvider);
                    // The caller's codes are split on commas. Each non-empty piece is upper-cased,
                    // cleaned and must exist, so "E01,,E02" checks E01 and E02.
                    foreach (string item in iErrCode.Trim().Split(','))
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            if (tsModelFacade.GetErrorCode(FunLib.CleanString(item.ToUpper())) == null)
                            {
                                oErrMessage = "ErrCode_Is_Not_Exists_IN_MES";
                                DisposeConn();
                                return false;
                            }
                        }
                    }
                }

                string tSN = GetSN(FunLib.CleanString(iSN.ToUpper()));
                ActionOnLineHelper OnLineHelper = new ActionOnLineHelper(DataProvider);
                messages = OnLineHelper.GetIDInfo(tSN);
                ProductInfo productInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                if (productInfo.LastSimulation == null)
                {
                    oErrMessage = "SN_NO_Simulation_Records";
                    DisposeConn();
                    return false;
                }

                //检查NG代码在MES中是否存在
                if (FunLib.CleanString(iResult.ToUpper()).Equals("NG"))
                {
                    // _result starts as true, but GetErrorInfor always assigns it. A null list
                    // together with false fails the call with ErrorCodeGroup_Is_Not_Exist_IN_MES.
                    string _ModelCode = productInfo.LastSimulation.ModelCode;
                    bool _result = true;
                    _ngErrorCodes = GetErrorInfor(FunLib.CleanString(iErrCode).ToUpper(), _ModelCode, out _result);
                    if (!_result && _ngErrorCodes == null)
                    {
                        oErrMessage = "ErrorCodeGroup_Is_Not_Exist_IN_MES";
                        DisposeConn();
                        return false;
                    }
                }

                object objOperation = baseMaintain.GetOperationByResource(FunLib.CleanString(iResCode).ToUpper());
                if (objOperation == null)
                {
                    oErrMessage = "ResCode_And_OPCode_Not_ Related ";
                    DisposeConn();
                    return false;
                }
                ThisResCodeOPCode = (objOperation as Operation2Resource).OPCode;
                #endregion

                try
                {
                    object objTraveler = itemFacade.GetItemRoute2Operation(productInfo.LastSimulation.ItemCode.ToUpper(),
                        productInfo.LastSimulation.RouteCode.ToUpper(), ThisResCodeOPCode);

                    // As in the other overload, a missing mapping, an empty OPControl or a thrown
                    // lookup all set result to false and lead to the plain GOOD or NG path.
                    if (objTraveler != null && !string.IsNullOrEmpty((objTraveler as SydaDor.eMES.Domain.MOModel.ItemRoute2OP).OPControl))
                    {
                        strOPActivity = (objTraveler as SydaDor.eMES.Domain.MOModel.ItemRoute2OP).OPControl;
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }

                //做上转换后需判断当前工序与resource对应工序是一致的，代表工序是正确的
                if (result)
                {
                    // With both flags set, convert and post happen in one transaction. The steps
                    // and error selection match the five-argument overload, apart from the
                    // description argument.
                    if (strOPActivity[1].Equals('1'))  //IsIDTranslate
                    {
                        if (strOPActivity[2].Equals('1')) //testing
                        {
                            if (productInfo.LastSimulation == null)
                            {
                                oErrMessage = "SN_NO_Simulation_Records";
                                DisposeConn();
                                return false;
                            }
                            if (((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation != null)
                            {
                                object objIMEI = MoFacade.GetIMEIByMoCodeAndTSN(((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode, tSN);
                                if (objIMEI != null)
                                {
                                    _iMEI = (objIMEI as MO2IMEI).IMEI1;
                                    object objTransfer = olDB.GetOnWIPCardTransferBy(_iMEI, ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode);
                                    // The existence test and the translate-card test are combined
                                    // into one condition. A transfer on another card fails, while
                                    // no transfer at all passes.
                                    if (objTransfer != null && !(objTransfer as OnWIPCardTransfer).TranslateCard.Equals(tSN))
                                    {
                                        oErrMessage = "IMEI_And_TSN_Relationship_Does_Not_Exist";
                                        DisposeConn();
                                        return false;
                                    }
                                }
                                else
                                {
                                    oErrMessage = "IMEI_And_SN_Relationship_Does_Not_Exist";
                                    DisposeConn();
                                    return false;
                                }
                                string HisMo = productInfo.LastSimulation.MOCode;
                                string StnMo = ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode;
                                // The case-insensitive equality of the two MO codes, both read
                                // from the record cached in messages, becomes the merge flag.
                                isMerge = string.Compare(HisMo, StnMo, true) == 0;
                                liRunningcardSequence = (int)((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.RunningCardSequence;
                            }

                            //创建OnWIPTransfer
                            olDB.CreateNewOnWIPCardTransfer();
                            // As before, a missing next operation or next route is filled from the
                            // current ones before the conversion arguments are built.
                            if (string.IsNullOrEmpty(productInfo.LastSimulation.NextOPCode) || string.IsNullOrEmpty(productInfo.LastSimulation.NextRouteCode))
                            {
                                productInfo.LastSimulation.NextOPCode = productInfo.LastSimulation.OPCode;
                                productInfo.LastSimulation.NextRouteCode = productInfo.LastSimulation.RouteCode;
                            }
                            // The status from before conversion is kept so that it can be put back
                            // on the re-read product before GOOD or SMTNG runs.
                            string tempStatus = productInfo.LastSimulation.ProductStatus;
                            //参考ConvertCard
                            ConvertCardActionEventArgs tempData = new ConvertCardActionEventArgs("CONVERT",
                                productInfo.LastSimulation.RunningCard,
                                productInfo.LastSimulation.RunningCard,
                                iOperator.ToUpper(),
                                iResCode.ToUpper(),
                                productInfo,
                                _iMEI.ToUpper(),
                                "idmergetype_idmerge",
                                isMerge,
                                liRunningcardSequence,
                                true);
                            messages = OnLineHelper.GetIDInfo(tSN);
                            try
                            {
                                if (messages.IsSuccess())
                                {
                                    DataProvider.BeginTransaction();
                                    //IDMERGE ，DLL 做过NG 不能在提交OK资料问题的处理
                                    if (productInfo.LastSimulation.OPCode == ThisResCodeOPCode &&
                                        FunLib.CleanString(iResult.ToUpper()).Equals("OK") &&
                                        productInfo.LastSimulation.ProductStatus.Equals("GOOD"))
                                    {
                                        // The repeat-OK refusal also holds here. The card id is
                                        // appended to the message text, so the error is not one
                                        // fixed code.
                                        oErrMessage = ("CS_RepeatCollect_OnOneOP  CS_Param_ID :") + tSN;
                                        DataProvider.RollbackTransaction();
                                        DisposeConn();
                                        return false;
                                    }

                                    // CONVERT's messages go after the GetIDInfo message, which is
                                    // why the error selection below looks at index 1 before index
                                    // 0.
                                    IAction iAction = new ActionFactory(DataProvider).CreateAction("CONVERT");
                                    messages.AddMessages(iAction.Execute(tempData));
                                    if (!messages.IsSuccess())
                                    {
                                        DataProvider.RollbackTransaction();
                                        if (messages.Objects(0) != null)
                                        {
                                            try
                                            {
                                                if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                                {
                                                    if (messages.Objects(1).Body == string.Empty)
                                                    {
                                                        oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                    }
                                                    else
                                                    {
                                                        oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                    }
                                                    DisposeConn();
                                                    return false;
                                                }
                                                if (messages.Objects(0).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            catch (Exception)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                DisposeConn();
                                                return false;
                                            }
                                        }
                                    }
                                    if (FunLib.CleanString(iResult).ToUpper().Equals("OK"))
                                    {
                                        //OK CHECK&GOOD
                                        messages = OnLineHelper.GetIDInfo(tSN);
                                        // The product is re-read inside the transaction, so GOOD
                                        // sees the converted record. A missing record rolls back
                                        // the conversion too.
                                        productInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                                        if (productInfo.LastSimulation == null)
                                        {
                                            oErrMessage = "SN_NO_Simulation_Records";
                                            DataProvider.RollbackTransaction();
                                            DisposeConn();
                                            return false;
                                        }
                                        messages = OnLineHelper.GetIDInfo(tSN);
                                        actionCheckStatus.ProductInfo = productInfo;
                                        IAction iActionGood = new ActionFactory(DataProvider).CreateAction("GOOD");
                                        // The status read before conversion is written back onto
                                        // the fresh product before GOOD runs with
                                        // actionCheckStatus.
                                        productInfo.LastSimulation.ProductStatus = tempStatus;
                                        messages.AddMessages(((IActionWithStatus)iActionGood).Execute(
                                            new ActionEventArgs("GOOD", tSN, FunLib.CleanString(iOperator.ToUpper()), FunLib.CleanString(iResCode.ToUpper()), productInfo), actionCheckStatus));
                                        if (messages.IsSuccess())
                                        {
                                            DataProvider.CommitTransaction();
                                            DisposeConn();
                                            return true;
                                        }
                                        // GOOD failed: the rollback undoes CONVERT as well, and
                                        // the error is then picked from the combined message list.
                                        DataProvider.RollbackTransaction();
                                        if (messages.Objects(0) != null)
                                        {
                                            try
                                            {
                                                if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                                {
                                                    if (messages.Objects(1).Body == string.Empty)
                                                    {
                                                        oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                    }
                                                    else
                                                    {
                                                        oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                    }
                                                    DisposeConn();
                                                    return false;
                                                }
                                                if (messages.Objects(0).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            catch (Exception)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                DisposeConn();
                                                return false;
                                            }
                                        }
                                    }
                                    if (FunLib.CleanString(iResult).ToUpper().Equals("NG"))
                                    {
                                        //NG
                                        OnLineHelper = new ActionOnLineHelper(DataProvider);
                                        messages = OnLineHelper.GetIDInfo(tSN);
                                        ProductInfo ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                                        // The product is re-read after conversion for NG, and the
                                        // later GetIDInfo call only renews the message list.
                                        ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                                        if (ngProductInfo.LastSimulation == null)
                                        {
                                            oErrMessage = "SN_NO_Simulation_Records";
                                            DataProvider.RollbackTransaction();
                                            DisposeConn();
                                            return false;
                                        }
                                        messages = OnLineHelper.GetIDInfo(tSN);
                                        IAction iActionNG = new ActionFactory(DataProvider).CreateAction("SMTNG");
                                        // The pre-conversion status is restored. SMTNG then
                                        // receives the group pairs and iTSMemo, where the other
                                        // overload passes the raw code.
                                        ngProductInfo.LastSimulation.ProductStatus = tempStatus;
                                        messages.AddMessages(iActionNG.Execute(new TSActionEventArgs("NG",
                                                    tSN, FunLib.CleanString(iOperator.ToUpper()),
                                                    FunLib.CleanString(iResCode.ToUpper()), ngProductInfo, _ngErrorCodes, null, iTSMemo)));
                                        if (messages.IsSuccess())
                                        {
                                            DataProvider.CommitTransaction();
                                            DisposeConn();
                                            return true;
                                        }
                                        DataProvider.RollbackTransaction();
                                        if (messages.Objects(0) != null)
                                        {
                                            try
                                            {
                                                if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                                {
                                                    if (messages.Objects(1).Body == string.Empty)
                                                    {
                                                        oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                    }
                                                    else
                                                    {
                                                        oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                    }
                                                    DisposeConn();
                                                    return false;
                                                }
                                                if (messages.Objects(0).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            catch (Exception)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                DisposeConn();
                                                return false;
                                            }
                                        }
                                    }
                                }
                                else if (messages.Objects(0) != null)
                                {
                                    // The re-read before conversion failed and no transaction was
                                    // begun, so the error is reported without a rollback.
                                    try
                                    {
                                        if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                        {
                                            if (messages.Objects(1).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        if (messages.Objects(0).Body == string.Empty)
                                        {
                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        }
                                        else
                                        {
                                            oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                        }
                                        DisposeConn();
                                        return false;
                                    }
                                    catch (Exception)
                                    {
                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        DisposeConn();
                                        return false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception anywhere in the combined block rolls back CONVERT
                                // and any posted result, and returns the raw exception message.
                                DataProvider.RollbackTransaction();
                                oErrMessage = ex.Message;
                                DisposeConn();
                                return false;
                            }
                        }
                    }
                    // If neither flag is set while the route has this operation, the call fails
                    // before any action runs.
                    if (strOPActivity[1] != '1' && strOPActivity[2] != '1')
                    {
                        oErrMessage = "OPCode_Not_Equals_IDTranslate_Or_Testing";
                        DisposeConn();
                        return false;
                    }
                    // Testing flag set: the checks and the conversion arguments match the
                    // five-argument overload. The conversion commits on its own before GOOD or NG
                    // is posted.
                    if (strOPActivity[2].Equals('1'))
                    {
                        if (productInfo.LastSimulation == null)
                        {
                            oErrMessage = "SN_NO_Simulation_Records";
                            DisposeConn();
                            return false;
                        }
                        if (((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation != null)
                        {
                            object objIMEI = MoFacade.GetIMEIByMoCodeAndTSN(((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode, tSN);
                            if (objIMEI != null)
                            {
                                _iMEI = (objIMEI as MO2IMEI).IMEI1;
                                object objTransfer = olDB.GetOnWIPCardTransferBy(_iMEI, ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode);
                                if (objTransfer != null && !(objTransfer as OnWIPCardTransfer).TranslateCard.Equals(tSN))
                                {
                                    oErrMessage = "IMEI_And_TSN_Relationship_Does_Not_Exist";
                                    DisposeConn();
                                    return false;
                                }
                            }
                            else
                            {
                                oErrMessage = "IMEI_And_SN_Relationship_Does_Not_Exist";
                                DisposeConn();
                                return false;
                            }
                            string HisMo = productInfo.LastSimulation.MOCode;
                            string StnMo = ((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.MOCode;
                            isMerge = string.Compare(HisMo, StnMo, true) == 0;
                            liRunningcardSequence = (int)((ProductInfo)((object[])messages.GetData().Values)[0]).LastSimulation.RunningCardSequence;
                        }
                        //创建OnWIPTransfer
                        olDB.CreateNewOnWIPCardTransfer();

                        // Operator and resource are cleaned and upper-cased here. The IMEI is
                        // passed exactly as read from the record.
                        ConvertCardActionEventArgs tempData = new ConvertCardActionEventArgs("CONVERT",
                                productInfo.LastSimulation.RunningCard,
                                productInfo.LastSimulation.RunningCard,
                                FunLib.CleanString(iOperator.ToUpper()),//作业员
                                FunLib.CleanString(iResCode.ToUpper()),//资源代码
                                productInfo,//产品信息
                                _iMEI,
                                "idmergetype_idmerge",
                                isMerge,
                                liRunningcardSequence,
                                true);
                        // A successful re-read gates the conversion. No repeat-OK check is made on
                        // this path.
                        messages = OnLineHelper.GetIDInfo(tSN);
                        if (messages.IsSuccess())
                        {
                            DataProvider.BeginTransaction();
                            try
                            {
                                IAction iAction = new ActionFactory(DataProvider).CreateAction("CONVERT");
                                messages.AddMessages(iAction.Execute(tempData));
                                // The commit makes the conversion permanent before the plain path
                                // below begins its own transaction for GOOD or NG.
                                if (messages.IsSuccess())
                                {
                                    DataProvider.CommitTransaction();
                                }
                                else
                                {
                                    DataProvider.RollbackTransaction();
                                    if (messages.Objects(0) != null)
                                    {
                                        try
                                        {
                                            if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                            {
                                                if (messages.Objects(1).Body == string.Empty)
                                                {
                                                    oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                                }
                                                else
                                                {
                                                    oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                                }
                                                DisposeConn();
                                                return false;
                                            }
                                            if (messages.Objects(0).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        catch (Exception)
                                        {
                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            DisposeConn();
                                            return false;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // An exception during CONVERT rolls back, and the error is then
                                // chosen from the message list in the usual order.
                                DataProvider.RollbackTransaction();
                                if (messages.Objects(0) != null)
                                {
                                    try
                                    {
                                        if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                        {
                                            if (messages.Objects(1).Body == string.Empty)
                                            {
                                                oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                            }
                                            else
                                            {
                                                oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                            }
                                            DisposeConn();
                                            return false;
                                        }
                                        if (messages.Objects(0).Body == string.Empty)
                                        {
                                            oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        }
                                        else
                                        {
                                            oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                        }
                                        DisposeConn();
                                        return false;
                                    }
                                    catch (Exception)
                                    {
                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        DisposeConn();
                                        return false;
                                    }
                                }
                            }
                        }
                        else if (messages.Objects(0) != null)
                        {
                            // The re-read failed, so neither a transaction nor a conversion took
                            // place.
                            try
                            {
                                if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                {
                                    if (messages.Objects(1).Body == string.Empty)
                                    {
                                        oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                    }
                                    else
                                    {
                                        oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                    }
                                    DisposeConn();
                                    return false;
                                }
                                if (messages.Objects(0).Body == string.Empty)
                                {
                                    oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                }
                                else
                                {
                                    oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                }
                                DisposeConn();
                                return false;
                            }
                            catch (Exception)
                            {
                                oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                DisposeConn();
                                return false;
                            }
                        }
                    }
                }
                // Same plain GOOD/NG path as in the other overload, reached without route control
                // or with the ID-translate or the testing flag set.
                if (!result || strOPActivity[1].Equals('1') || strOPActivity[2].Equals('1')) //work assign
                {
                    // OK on the plain path: the transaction is begun before the null check so that
                    // exit can roll it back.
                    if (FunLib.CleanString(iResult).ToUpper().Equals("OK"))
                    {
                        //OK CHECK&GOOD
                        DataProvider.BeginTransaction();
                        try
                        {
                            if (productInfo.LastSimulation == null)
                            {
                                oErrMessage = "SN_NO_Simulation_Records";
                                DataProvider.RollbackTransaction();
                                DisposeConn();
                                return false;
                            }
                            // GetIDInfo only renews the message list. GOOD runs on productInfo
                            // from the initial read, together with actionCheckStatus.
                            messages = OnLineHelper.GetIDInfo(tSN);
                            actionCheckStatus.ProductInfo = productInfo;
                            IAction iActionGood = new ActionFactory(DataProvider).CreateAction("GOOD");
                            messages.AddMessages(((IActionWithStatus)iActionGood).Execute(
                                new ActionEventArgs("GOOD", tSN, FunLib.CleanString(iOperator.ToUpper()), FunLib.CleanString(iResCode.ToUpper()), productInfo), actionCheckStatus));
                            if (messages.IsSuccess())
                            {
                                DataProvider.CommitTransaction();
                                DisposeConn();
                                return true;
                            }
                            DataProvider.RollbackTransaction();
                            if (messages.Objects(0) != null)
                            {
                                try
                                {
                                    if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                    {
                                        if (messages.Objects(1).Body == string.Empty)
                                        {
                                            oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        }
                                        else
                                        {
                                            oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                        }
                                        DisposeConn();
                                        return false;
                                    }
                                    if (messages.Objects(0).Body == string.Empty)
                                    {
                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                    }
                                    else
                                    {
                                        oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                    }
                                    DisposeConn();
                                    return false;
                                }
                                catch (Exception)
                                {
                                    oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                    DisposeConn();
                                    return false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataProvider.RollbackTransaction();
                            oErrMessage = ex.Message;
                            DisposeConn();
                            return false;
                        }
                    }
                    // NG on the plain path: the transaction is begun before the re-read. Any
                    // exception in the block rolls it back and returns the raw message.
                    if (FunLib.CleanString(iResult).ToUpper().Equals("NG"))
                    {
                        //NG
                        try
                        {
                            DataProvider.BeginTransaction();
                            // The product is re-read, and that fresh ProductInfo is what SMTNG
                            // receives together with the group pairs and the memo.
                            messages = OnLineHelper.GetIDInfo(tSN);
                            ProductInfo ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                            ngProductInfo = (ProductInfo)((object[])messages.GetData().Values)[0];
                            if (ngProductInfo.LastSimulation == null)
                            {
                                oErrMessage = "SN_NO_Simulation_Records";
                                DataProvider.RollbackTransaction();
                                DisposeConn();
                                return false;
                            }
                            messages = OnLineHelper.GetIDInfo(tSN);
                            IAction iActionNG = new ActionFactory(DataProvider).CreateAction("SMTNG");
                            // SMTNG gets iTSMemo as its description, which may be null or empty
                            // when no memo was given.
                            messages.AddMessages(iActionNG.Execute(new TSActionEventArgs("NG",
                                        tSN, FunLib.CleanString(iOperator.ToUpper()),
                                        FunLib.CleanString(iResCode.ToUpper()), ngProductInfo, _ngErrorCodes, null, iTSMemo)));
                            if (messages.IsSuccess())
                            {
                                DataProvider.CommitTransaction();
                                DisposeConn();
                                return true;
                            }
                            DataProvider.RollbackTransaction();
                            if (messages.Objects(0) != null)
                            {
                                try
                                {
                                    if (messages.Objects(1).Exception != null || !string.IsNullOrEmpty(messages.Objects(1).Body))
                                    {
                                        if (messages.Objects(1).Body == string.Empty)
                                        {
                                            oErrMessage = messages.Objects(1).Exception.Message.ToString().Replace('$', ' ').Trim();
                                        }
                                        else
                                        {
                                            oErrMessage = messages.Objects(1).Body.Replace('$', ' ').Trim();
                                        }
                                        DisposeConn();
                                        return false;
                                    }
                                    if (messages.Objects(0).Body == string.Empty)
                                    {
                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                    }
                                    else
                                    {
                                        oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                    }
                                    DisposeConn();
                                    return false;
                                }
                                catch (Exception)
                                {
                                    // The catch picks message 0's body when non-empty and
                                    // otherwise its exception text, matching the NG fallback of
                                    // the other overload.
                                    if (messages.Objects(0).Body == string.Empty)
                                    {
                                        oErrMessage = messages.Objects(0).Exception.Message.ToString().Replace('$', ' ').Trim();
                                    }
                                    else
                                    {
                                        oErrMessage = messages.Objects(0).Body.Replace('$', ' ').Trim();
                                    }
                                    DisposeConn();
                                    return false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DataProvider.RollbackTransaction();
                            oErrMessage = ex.Message;
                            DisposeConn();
                            return false;
                        }
                    }
                }
                DisposeConn();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions not handled by an inner block return their message with '$' replaced
                // by a space and trimmed.
                oErrMessage = ex.Message.Replace('$', ' ').Trim();
                DisposeConn();
                return false;
            }
        }

        /// <summary>
        /// 获取不良代码对应的不良代码组
        /// </summary>
        /// <param name="iErrorCode"></param>
        /// <param name="oResult"></param>
        /// <returns></returns>
        private object[] GetErrorInfor(string iErrorCode, string modelCode, out bool oResult)
        {
            // Starts as true and turns false only when a code has no group for the model. A false
            // result always comes with a null return.
            oResult = true;
            TSModelFacade TSMaintain = new TSModelFacade(DataProvider);
            ArrayList returnObj = new ArrayList();
            ArrayList errs = new ArrayList();
            ArrayList errsNotSame = new ArrayList();
            object[] _errorCodes = null;
            // Outer commas are trimmed before splitting, so ",E1,E2," gives E1 and E2. Interior
            // empty pieces stay: "E1,,E2" gives E1, an empty string and E2, and the empty string
            // is looked up like any other code.
            _errorCodes = iErrorCode.Trim().ToUpper().Trim(new char[] { ',' }).Split(',');
            for (int i = 0; i < _errorCodes.Length; i++)
            {
                string errorCode = (string)_errorCodes[i];
                errs.Add(errorCode);
            }
            // Duplicates are removed while keeping first-seen order, so "E2,E1,E2" becomes E2, E1.
            // This means each code is looked up and paired only once.
            foreach (string item in errs)
            {
                if (!errsNotSame.Contains(item))
                {
                    errsNotSame.Add(item);
                }

            }
            foreach (string item in errsNotSame)
            {
                ErrorCodeGroup2ErrorCode code = new ErrorCodeGroup2ErrorCode();
                code.ErrorCode = item;
                // Each distinct code is paired with the group found for it under the given model
                // code.
                object bufferObject = TSMaintain.GetErrorCodeGroupByModelAndErrorCode(item, modelCode);
                if (bufferObject != null)
                {
                    code.ErrorCodeGroup = ((ErrorCodeGroup2ErrorCode)bufferObject).ErrorCodeGroup;
                }
                else
                {
                    // The first code without a group ends the loop and returns null with false.
                    // Pairs already built for earlier codes are dropped.
                    oResult = false;
                    _errorCodes = null;
                    return _errorCodes;
                }

                returnObj.Add(code);
            }

            // The list is turned into a typed array of code and group pairs, returned through the
            // object[] return type.
            return (ErrorCodeGroup2ErrorCode[])returnObj.ToArray(typeof(ErrorCodeGroup2ErrorCode));
        }
        /// <summary>
        ///  实体条码是否分割、报废
        /// </summary>
        /// <param name="rcard"></param>
        /// <param name="rcardseq"></param>
        /// <param name="mocode"></param>
        /// <returns></returns>
        private bool CheckIMEISpliteOrScrape(string rcard, decimal rcardseq, string mocode)
        {
            // Counts test records for this card, card sequence and MO whose status is
            // tsstatus_scrap or tsstatus_split. Text values are quoted with single quotes doubled,
            // and null is treated as empty, so the card "A'B" is written as 'A''B'.
            string s_sql = string.Format(" select count(*) from tblts where rcard='{0}' and rcardseq={1} and mocode='{2}' and tsstatus in ('{3}','{4}')",
                (rcard ?? string.Empty).Replace("'", "''"), rcardseq, (mocode ?? string.Empty).Replace("'", "''"), "tsstatus_scrap", "tsstatus_split");
            // Any count above zero returns true, so a single scrap or split record is enough.
            if (DataProvider.GetCount(new SQLCondition(s_sql)) > 0)
            {
                //报废/分割
                return true;
            }
            else
            {
                //没有报废/分割
                return false;
            }
        }
        /// <summary>
        /// 释放数据库连接
        /// </summary>
        private void DisposeConn()
        {
            // DataProvider is read through the property, which creates a provider if none exists
            // yet, so this null check only guards against the manager returning null.
            if (this.DataProvider != null)
            {
                // The provider is cast to SQLDomainDataProvider to reach its persist broker. A
                // failed cast or a failing close throws inside the try, and the catch only logs
                // the message, so callers always continue.
                try
                {
                    ((Common.DomainDataProvider.SQLDomainDataProvider)this.DataProvider).PersistBroker.CloseConnection();
                }
                catch (Exception ex)
                {
                    Common.Log.Error(ex.Message);
                }
            }
        }
    }
}
