// Stand-in for the vendor's pinpad SDK: its enums and data types, with only the members that
// Program.cs uses.
using System;
using System.Collections.Generic;
using Ibox.Pro.SDK.External.Entry;

namespace Ibox.Pro.SDK.External
{
    public enum ReaderType
    {
        RP05COM
    }

    public enum Currency
    {
        Rub
    }

    public enum PaymentMethod
    {
        ICC
    }

    public enum ReverseMode
    {
        Return, Cancel
    }

    public enum PaymentError
    {
        InvalidAmount = 1, ReaderDisconnected
    }

    public enum ReaderEvent
    {
        CardInserted, Disconnected, PaymentCanceled, CardTimeout
    }

    public enum ReverseEvent
    {
        TransactionNotFound, InvalidInputType, CantReverse
    }
}

namespace Ibox.Pro.SDK.External.Context
{
    public class PaymentContext
    {
        public decimal Amount { get; set; }
        public Currency Currency { get; set; }
        public string Description { get; set; }
        public string ReceiptEmail { get; set; }
        public string ReceiptPhone { get; set; }
        public string ExtID { get; set; }
        public PaymentMethod Method { get; set; }
    }

    public class ReversePaymentContext
    {
        public string TransactionID { get; set; }
        public ReverseMode Mode { get; set; }
        public decimal? AmountToReverse { get; set; }
        public string ReceiptEmail { get; set; }
        public string ReceiptPhone { get; set; }
        public string ExtID { get; set; }
    }

    public class PaymentResultContext
    {
        public object ScheduleItem { get; set; }
        public Transaction TransactionItem { get; set; }
    }
}

namespace Ibox.Pro.SDK.External.Entry
{
    public class Transaction
    {
        public string ID { get; set; }
        public string Operation { get; set; }
        public decimal Amount { get; set; }
        public string Invoice { get; set; }
        public DateTime Date { get; set; }
        public string TerminalName { get; set; }
        public Card Card { get; set; }
        public string CardholderName { get; set; }
        public string AcquirerApprovalCode { get; set; }
        public Dictionary<string, string> EMVData { get; set; }
    }

    public class Card
    {
        public string IIN { get; set; }
        public string PANMasked { get; set; }
    }

    public class Account
    {
        public string BankName { get; set; }
        public string ClientName { get; set; }
        public string ClientLegalName { get; set; }
        public string ClientPhone { get; set; }
        public string ClientWeb { get; set; }
        public List<LinkedCard> LinkedCards { get; set; }
    }

    public class LinkedCard
    {
    }
}

namespace Ibox.Pro.SDK.External.Result
{
    public class APIAuthResult
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public Account Account { get; set; }
    }
}
