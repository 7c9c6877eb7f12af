/*
 * Carries out the station's actions on a running card. ActionFactory maps an action type to an
 * action object. GOOD and SMTNG both run ActionCollect.Execute, which checks the route rule
 * through ActionOnLineHelper and lets the subclass set status and next operation in Collect. It
 * then moves the card to the resource's operation, increments its sequence, updates the
 * simulation, inserts a report row and runs AfterCollect. CONVERT instead records a card transfer
 * to a new id. Refusals and exceptions thrown while an action runs come back as an error message;
 * only an unknown action type throws, from the factory.
 */
using System;
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Domain.DataCollect;
using SydaDor.eMES.Domain.MOModel;
using SydaDor.eMES.Domain.TSModel;
using SydaDor.eMES.MOModel;
using SydaDor.eMES.Web.Helper;
using UserControl;

namespace SydaDor.eMES.DataCollect.Action
{
    public interface IAction
    {
        Messages Execute(ActionEventArgs args);
    }

    /// <summary>
    /// Overload taking a check status; ActionCollect ignores the status.
    /// </summary>
    public interface IActionWithStatus : IAction
    {
        Messages Execute(ActionEventArgs args, ActionCheckStatus actionCheckStatus);
    }

    public class ActionFactory
    {
        private readonly IDomainDataProvider _domainDataProvider;

        public ActionFactory(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
        }

        /// <summary>
        /// GOOD, SMTNG or CONVERT.
        /// </summary>
        public IAction CreateAction(string actionType)
        {
            // The match is exact and case-sensitive, and any other type throws with the refusal
            // key followed by the type.
            switch (actionType)
            {
                case "GOOD":
                    return new ActionGood(_domainDataProvider);
                case "SMTNG":
                    return new ActionNG(_domainDataProvider);
                case "CONVERT":
                    return new ActionConvertCard(_domainDataProvider);
                default:
                    throw new ArgumentException("$CS_Action_Not_Exist " + actionType);
            }
        }
    }

    /// <summary>
    /// Collects a card at the args' resource: checks the route rule, then stores the card's new
    /// state and its simulation report. Refusals and failures come back as one error message.
    /// </summary>
    public abstract class ActionCollect : IActionWithStatus
    {
        protected readonly IDomainDataProvider DataProvider;

        protected ActionCollect(IDomainDataProvider domainDataProvider)
        {
            DataProvider = domainDataProvider;
        }

        /// <summary>
        /// The status is not used; this gives the same result as Execute(args).
        /// </summary>
        public Messages Execute(ActionEventArgs args, ActionCheckStatus actionCheckStatus)
        {
            return Execute(args);
        }

        public Messages Execute(ActionEventArgs args)
        {
            Messages messages = new Messages();
            try
            {
                ActionOnLineHelper onLineHelper = new ActionOnLineHelper(DataProvider);
                // This is the object from args.ProductInfo when the caller passed one, else the
                // stored state; either way it is the object changed and updated below.
                Simulation simulation = onLineHelper.GetSimulation(args);
                ItemRoute2OP operation;
                string error = onLineHelper.CheckRoute(args, simulation, out operation);
                if (error != null)
                {
                    messages.Add(new Message(MessageType.Error, error));
                    return messages;
                }
                // The database time is read once, so the simulation, the report and any repair
                // record carry the same date and time.
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                // Collect runs before OPCode is overwritten, so the simulation still holds the
                // card's previous operation while Collect decides status and next operation.
                Collect(simulation, operation, args);
                simulation.OPCode = operation.OPCode;
                // The sequence goes up once per collect. A card at 3 becomes 4, and the report and
                // any repair record carry 4.
                simulation.RunningCardSequence = simulation.RunningCardSequence + 1;
                simulation.ResourceCode = args.ResourceCode;
                simulation.MaintainUser = args.UserCode;
                simulation.MaintainDate = dbDateTime.DBDate;
                simulation.MaintainTime = dbDateTime.DBTime;
                // This is 0 when no current organization is set.
                simulation.OrganizationID = GlobalVariables.CurrentOrganizationID;
                DataProvider.Update(simulation);

                // The report copies the state just updated, so each collect adds one report row.
                SimulationReport report = new SimulationReport();
                report.RunningCard = simulation.RunningCard;
                report.RunningCardSequence = simulation.RunningCardSequence;
                report.MOCode = simulation.MOCode;
                report.ItemCode = simulation.ItemCode;
                report.OPCode = simulation.OPCode;
                report.ProductStatus = simulation.ProductStatus;
                report.ResourceCode = simulation.ResourceCode;
                report.MaintainUser = simulation.MaintainUser;
                report.MaintainDate = simulation.MaintainDate;
                report.MaintainTime = simulation.MaintainTime;
                report.OrganizationID = simulation.OrganizationID;
                DataProvider.Insert(report);
                // Runs after both writes; an exception here is returned as an error message like
                // any other.
                AfterCollect(simulation, args);
            }
            catch (Exception ex)
            {
                messages.Add(new Message(ex));
            }
            return messages;
        }

        /// <summary>
        /// Sets the card's status and next operation for this collect.
        /// </summary>
        protected abstract void Collect(Simulation simulation, ItemRoute2OP operation, ActionEventArgs args);

        protected virtual void AfterCollect(Simulation simulation, ActionEventArgs args)
        {
        }
    }

    /// <summary>
    /// GOOD: the card moves on to the next operation by OPSEQ (none after the last).
    /// </summary>
    public class ActionGood : ActionCollect
    {
        public ActionGood(IDomainDataProvider domainDataProvider) : base(domainDataProvider)
        {
        }

        protected override void Collect(Simulation simulation, ItemRoute2OP operation, ActionEventArgs args)
        {
            // The next operation comes after operation.OPSeq on the card's route. When there is
            // none, the card is at its last operation, and next route and next operation become
            // empty strings.
            ItemRoute2OP next = new ItemFacade(DataProvider).GetNextItemRoute2Operation(simulation.ItemCode, simulation.RouteCode, operation.OPSeq) as ItemRoute2OP;
            simulation.ProductStatus = "GOOD";
            simulation.NextRouteCode = next == null ? string.Empty : simulation.RouteCode;
            simulation.NextOPCode = next == null ? string.Empty : next.OPCode;
        }
    }

    /// <summary>
    /// SMTNG: the card is NG at this operation, which it must pass again, and gets a new repair
    /// record with the args' error codes and memo.
    /// </summary>
    public class ActionNG : ActionCollect
    {
        public ActionNG(IDomainDataProvider domainDataProvider) : base(domainDataProvider)
        {
        }

        protected override void Collect(Simulation simulation, ItemRoute2OP operation, ActionEventArgs args)
        {
            // NextOPCode is left as is. The route rule required it to equal this operation, so the
            // card must pass this operation again. The repeat check only refuses GOOD cards, so
            // the NG card may be collected here again.
            simulation.ProductStatus = "NG";
        }

        protected override void AfterCollect(Simulation simulation, ActionEventArgs args)
        {
            // SMTNG needs TSActionEventArgs. With other args the cast throws, and Execute returns
            // that as an error message after the card and report were written.
            TSActionEventArgs tsArgs = (TSActionEventArgs)args;
            Domain.TS.TS ts = new Domain.TS.TS();
            // Format "N" gives 32 hex digits without hyphens, upper-cased here.
            ts.TSID = Guid.NewGuid().ToString("N").ToUpper();
            ts.RunningCard = simulation.RunningCard;
            ts.RunningCardSequence = simulation.RunningCardSequence;
            ts.MOCode = simulation.MOCode;
            ts.ModelCode = simulation.ModelCode;
            ts.OPCode = simulation.OPCode;
            ts.ResourceCode = simulation.ResourceCode;
            ts.TSStatus = "tsstatus_new";
            ts.TSMemo = tsArgs.TSMemo;
            ts.MaintainUser = simulation.MaintainUser;
            ts.MaintainDate = simulation.MaintainDate;
            ts.MaintainTime = simulation.MaintainTime;
            ts.OrganizationID = simulation.OrganizationID;
            DataProvider.Insert(ts);
            // ErrorCodes must hold ErrorCodeGroup2ErrorCode objects; each one adds one TSErrorCode
            // row under the new TSID.
            foreach (ErrorCodeGroup2ErrorCode code in tsArgs.ErrorCodes)
            {
                Domain.TS.TSErrorCode tsErrorCode = new Domain.TS.TSErrorCode();
                tsErrorCode.TSID = ts.TSID;
                tsErrorCode.ErrorCodeGroup = code.ErrorCodeGroup;
                tsErrorCode.ErrorCode = code.ErrorCode;
                tsErrorCode.RunningCard = ts.RunningCard;
                DataProvider.Insert(tsErrorCode);
            }
        }
    }

    /// <summary>
    /// CONVERT: records the card's translation to its new id, which may not have been translated
    /// from another card.
    /// </summary>
    public class ActionConvertCard : IAction
    {
        private readonly IDomainDataProvider _domainDataProvider;

        public ActionConvertCard(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
        }

        public Messages Execute(ActionEventArgs args)
        {
            Messages messages = new Messages();
            try
            {
                ConvertCardActionEventArgs convertArgs = (ConvertCardActionEventArgs)args;
                DataCollectFacade dataCollectFacade = new DataCollectFacade(_domainDataProvider);
                // The MO code comes from the card's current simulation, which scopes the transfer
                // lookup.
                string moCode = new ActionOnLineHelper(_domainDataProvider).GetSimulation(args).MOCode;
                OnWIPCardTransfer transfer = dataCollectFacade.GetOnWIPCardTransferBy(convertArgs.TranslateToCard, moCode) as OnWIPCardTransfer;
                if (transfer != null)
                {
                    // A transfer from the same source card counts as already done: no message,
                    // nothing written. A transfer from another card is refused.
                    if (transfer.TranslateCard != convertArgs.SourceCard)
                    {
                        messages.Add(new Message(MessageType.Error, "$CS_ID_Has_Been_Translated_From_Other_Card"));
                    }
                    return messages;
                }
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(_domainDataProvider);
                // A new transfer is filled in and inserted only when the new id has none yet in
                // this MO.
                transfer = dataCollectFacade.CreateNewOnWIPCardTransfer();
                transfer.RunningCard = convertArgs.TranslateToCard;
                transfer.MOCode = moCode;
                transfer.TranslateCard = convertArgs.SourceCard;
                // The sequence comes from the args, not from the simulation.
                transfer.TranslateCardSequence = convertArgs.RunningCardSequence;
                transfer.IDMergeType = convertArgs.IDMergeType;
                transfer.MaintainUser = convertArgs.UserCode;
                transfer.MaintainDate = dbDateTime.DBDate;
                transfer.MaintainTime = dbDateTime.DBTime;
                _domainDataProvider.Insert(transfer);
            }
            catch (Exception ex)
            {
                messages.Add(new Message(ex));
            }
            return messages;
        }
    }
}
