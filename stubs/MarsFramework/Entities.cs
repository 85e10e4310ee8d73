// Stand-in for the host framework's entities that the points-bank plug-in reads and writes. The
// real framework is its maker's and is not served; this holds only the members that src/ uses.
using System;
using System.Collections.ObjectModel;

namespace Maritz.MMS.Entities
{
    public enum PhoneType { UnassignedTelephone, CellularTelephone }
}

namespace Maritz.MMS.Entities.Core
{
    public class ServiceStatus
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public string DisplayMessage { get; set; }
        public Collection<string> DetailedMessage { get; set; }
    }
}

namespace Maritz.MMS.Entities.Performance
{
    using Maritz.MMS.Entities.Performance.Interfaces;

    public enum Mode { IStart, IEnd, IError }

    public class MMSEvent : IEvent
    {
        public MMSEvent ParentEvent { get; set; }
        public Guid EventID { get; set; }
        public Guid TransactionID { get; set; }
        public int ServiceID { get; set; }
        public string ClientName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public Mode Mode { get; set; }
    }
}

namespace Maritz.MMS.Entities.Performance.Interfaces
{
    using Maritz.MMS.Entities.Performance;

    public interface IEvent
    {
        MMSEvent ParentEvent { get; set; }
        Guid EventID { get; set; }
        Guid TransactionID { get; set; }
        int ServiceID { get; set; }
        string ClientName { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime EndDateTime { get; set; }
        Mode Mode { get; set; }
    }
}

namespace Maritz.MMS.Entities.Participant
{
    public class ParticipantIdentity
    {
        public string accountIdentifier { get; set; }
        public Collection<AccountParm> accountParms { get; set; }
    }

    public class AccountParm
    {
        public string parmGroupName { get; set; }
        public string parmName { get; set; }
        public string parmValue { get; set; }
    }

    public class Participant
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ParticipantPointBalance pointBalance { get; set; }
        public ParticipantConfigurations participantConfigurations { get; set; }
        public IndividualInformation contactInformation { get; set; }
    }

    public class ParticipantPointBalance
    {
        public string pointBalance { get; set; }
    }

    public class ParticipantConfigurations
    {
    }

    public class IndividualInformation
    {
        public ParticipantDemographics contactInformation { get; set; }
    }

    public class ParticipantDemographics
    {
        public ContactName contactName { get; set; }
        public string emailAddress { get; set; }
        public Collection<Address> addresses { get; set; }
        public Collection<ContactNumber> contactNumbers { get; set; }
    }

    public class ContactName
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
    }

    public class Address
    {
        public string addressLine1 { get; set; }
        public string addressLine2 { get; set; }
        public string city { get; set; }
        public string stateProvince { get; set; }
        public string postalCode { get; set; }
        public string countryCode { get; set; }
    }

    public class ContactNumber
    {
        public string phoneNumber { get; set; }
        public PhoneType phoneType { get; set; }
    }
}

namespace Maritz.MMS.Entities.Billing
{
    public class BillableComponent
    {
        public string componentValueType { get; set; }
        public string componentValue { get; set; }
    }
}

namespace Maritz.MMS.Entities.PointsBank
{
    using Maritz.MMS.Entities.Billing;
    using Maritz.MMS.Entities.Core;
    using Maritz.MMS.Entities.Participant;

    public class AccountInfoSearchResult
    {
        public ServiceStatus status { get; set; } = new ServiceStatus();
        public Participant participant { get; set; }
    }

    public class PointBalanceSearchResult
    {
        public ServiceStatus status { get; set; } = new ServiceStatus();
        public Participant participant { get; set; }
    }

    public class DemographicsSearchResult
    {
        public ServiceStatus status { get; set; } = new ServiceStatus();
        public Participant participant { get; set; }
    }

    public class TransactionInformation
    {
        public string transactionReferenceCode { get; set; }
    }

    public class RedeemPointsSearchResult
    {
        public ServiceStatus status { get; set; } = new ServiceStatus();
        public TransactionInformation transactionInformation { get; set; }
    }

    public class CancelPointsSearchResult
    {
        public ServiceStatus status { get; set; } = new ServiceStatus();
        public TransactionInformation transactionInformation { get; set; }
    }

    public class ReturnPointsSearchResult
    {
        public ServiceStatus status { get; set; } = new ServiceStatus();
        public TransactionInformation transactionInformation { get; set; }
    }

    public class RedeemPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public RedemptionDetails redemptionDetails { get; set; }
    }

    public class RedemptionDetails
    {
        public OrderInformation orderInformation { get; set; }
        public RedemptionInformation redemptionInformation { get; set; }
        public Collection<Item> items { get; set; }
    }

    public class OrderInformation
    {
        public string currentOrderId { get; set; }
    }

    public class RedemptionInformation
    {
        public long pointAmount { get; set; }
        public string invoiceId { get; set; }
    }

    public class Item
    {
        public CatalogInformation catalogInformation { get; set; }
        public ItemInformation itemInformation { get; set; }
        public PricingInformation pricingInformation { get; set; }
    }

    public class CatalogInformation
    {
        public string catalogItemNumber { get; set; }
        public string catalogItemDescription { get; set; }
    }

    public class ItemInformation
    {
        public string quantity { get; set; }
    }

    public class PricingInformation
    {
        public Collection<BillableComponent> billableComponents { get; set; }
    }

    public class CancelPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public CancelDetails cancelDetails { get; set; }
    }

    public class CancelDetails
    {
        public CancelInformation cancelInformation { get; set; }
    }

    public class CancelInformation
    {
        public string invoiceId { get; set; }
        public long? pointAmount { get; set; }
    }

    public class ReturnPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ReturnDetails returnDetails { get; set; }
    }

    public class ReturnDetails
    {
        public ReturnInformation returnInformation { get; set; }
    }

    public class ReturnInformation
    {
        public string invoiceId { get; set; }
        public long? pointAmount { get; set; }
    }

    // The jobs this plug-in leaves unserved take and give these.
    public class IssuePointsSearchOptions { }
    public class IssuePointsSearchResult { }
    public class ReversePointsSearchOptions { }
    public class ReversePointsSearchResult { }
    public class TransactionSearchOptions { }
    public class TransactionSearchResult { }
    public class TransactionExtendedSearchOptions { }
    public class TransactionExtendedSearchResult { }
    public class HoldPointsSearchOptions { }
    public class HoldPointsSearchResult { }
    public class ServiceStatusCheckSearchOptions { }
    public class ServiceStausSearchResult { }
    public class AccountBalancesSearchResult { }
    public class AccountBalancesByDescriptionSearchOptions { }
    public class AccountBalancesByDescriptionSearchResult { }
}
