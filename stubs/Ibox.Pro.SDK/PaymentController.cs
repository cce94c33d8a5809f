// Stand-in for the vendor's pinpad SDK, its pinpad and the processing and sign-in server behind it.
// The pinpad is the text file that the port names, played line by line; the server's accounts and
// approved transactions are the files ibox_accounts.txt and ibox_transactions.txt in the working
// folder. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Ibox.Pro.SDK.External.Context;
using Ibox.Pro.SDK.External.Entry;
using Ibox.Pro.SDK.External.Result;

namespace Ibox.Pro.SDK.External
{
    public class PaymentController
    {
        private const string AccountsFile = "ibox_accounts.txt";
        // A line a transaction: ID;amount;amount reversed;IIN;masked PAN;cardholder name;AID
        private const string TransactionsFile = "ibox_transactions.txt";

        public delegate int SelectApplicationCallback(List<string> apps);
        public delegate bool ConfirmScheduleCallback(List<KeyValuePair<DateTime, decimal>> steps, decimal total);
        public delegate bool ScheduleCreationFailedCallback(PaymentError error, string description);
        public delegate void ReaderEventHandler(ReaderEvent readerEvent);
        public delegate void ErrorEventHandler(PaymentError error, string description);
        public delegate void TransactionStartedEventHandler(string transactionID);
        public delegate void TransactionFinishedEventHandler(PaymentResultContext result);
        public delegate void ReverseEventHandler(ReverseEvent reverseEvent, string description);

        public static PaymentController Instance { get; } = new PaymentController();

        public string ClientProductCode { get; set; }
        public SelectApplicationCallback SelectApplicationDelegate { get; set; }
        public ConfirmScheduleCallback ConfirmScheduleDelegate { get; set; }
        public ScheduleCreationFailedCallback ScheduleCreationFailedDelegate { get; set; }
        public bool SinglestepEMV { get; set; }
        public bool IsConnected { get; private set; }
        public bool IsPaymentInProgress { get; private set; }

        public event ReaderEventHandler ReaderEvent;
        public event ErrorEventHandler ErrorEvent;
        public event TransactionStartedEventHandler TransactionStartedEvent;
        public event TransactionFinishedEventHandler TransactionFinishedEvent;
        public event ReverseEventHandler ReverseEvent;

        private string login;
        private string password;
        private ReaderType readerType;
        private string port;

        public void SetCredentials(string login, string password)
        {
            this.login = login;
            this.password = password;
        }

        public void SetReaderType(ReaderType readerType, string port)
        {
            this.readerType = readerType;
            this.port = port;
        }

        public void Enable()
        {
            IsConnected = File.Exists(port);
        }

        public APIAuthResult Auth()
        {
            if (!File.Exists(AccountsFile))
                return new APIAuthResult { ErrorCode = 1, ErrorMessage = "No accounts file " + AccountsFile };
            string[] account = File.ReadAllLines(AccountsFile).Select(line => line.Split(';')).FirstOrDefault(fields => fields[0] == login);
            if (account == null)
                return new APIAuthResult { ErrorCode = 1, ErrorMessage = "Unknown login " + login };
            if (account[1] != password)
                return new APIAuthResult { ErrorCode = 1, ErrorMessage = "Wrong password for " + login };
            return new APIAuthResult
            {
                Account = new Account { BankName = account[2], ClientName = account[3], ClientLegalName = account[4], ClientPhone = account[5], ClientWeb = account[6], LinkedCards = new List<LinkedCard>() }
            };
        }

        public void StartPayment(PaymentContext context)
        {
            Start(() => Pay(context));
        }

        public void StartReverse(ReversePaymentContext context)
        {
            Start(() => Reverse(context));
        }

        // A foreground thread, so the process stays up until the operation has ended.
        private void Start(Action operation)
        {
            IsPaymentInProgress = true;
            new Thread(() =>
            {
                try
                {
                    operation();
                }
                finally
                {
                    IsPaymentInProgress = false;
                }
            }).Start();
        }

        private void Pay(PaymentContext context)
        {
            if (context.Amount <= 0)
            {
                ErrorEvent?.Invoke(PaymentError.InvalidAmount, "The amount must be more than 0, not " + context.Amount);
                return;
            }
            foreach (string line in File.ReadAllLines(port).Select(text => text.Trim()))
            {
                if (Enum.IsDefined(typeof(ReaderEvent), line))
                {
                    var readerEvent = (ReaderEvent)Enum.Parse(typeof(ReaderEvent), line);
                    ReaderEvent?.Invoke(readerEvent);
                    if (readerEvent == External.ReaderEvent.Disconnected)
                    {
                        ErrorEvent?.Invoke(PaymentError.ReaderDisconnected, "The pinpad was disconnected during the payment");
                        return;
                    }
                    if (readerEvent == External.ReaderEvent.PaymentCanceled || readerEvent == External.ReaderEvent.CardTimeout)
                        return;
                }
                else if (line.Contains(";"))
                {
                    string[] card = line.Split(';');
                    ReaderEvent?.Invoke(External.ReaderEvent.CardInserted);
                    List<string> aids = card[2].Split(',').ToList();
                    string aid = aids.Count > 1 ? aids[SelectApplicationDelegate(aids)] : aids[0];
                    string pan = card[0];
                    Approve(Load(), "Оплата", context.Amount, 0, new[] { pan.Substring(0, 6), pan.Substring(0, 4) + "*" + pan.Substring(pan.Length - 4), card[1], aid });
                    return;
                }
            }
            ReaderEvent?.Invoke(External.ReaderEvent.CardTimeout);
        }

        private void Reverse(ReversePaymentContext context)
        {
            if (string.IsNullOrEmpty(context.TransactionID))
            {
                ReverseEvent?.Invoke(External.ReverseEvent.InvalidInputType, "No transaction ID was given");
                return;
            }
            List<string[]> transactions = Load();
            string[] payment = transactions.FirstOrDefault(fields => fields[0] == context.TransactionID);
            if (payment == null)
            {
                ReverseEvent?.Invoke(External.ReverseEvent.TransactionNotFound, "No transaction " + context.TransactionID);
                return;
            }
            decimal reversed = decimal.Parse(payment[2], CultureInfo.InvariantCulture);
            decimal left = decimal.Parse(payment[1], CultureInfo.InvariantCulture) - reversed;
            decimal amount = context.AmountToReverse ?? left;
            if (amount <= 0 || amount > left)
            {
                ReverseEvent?.Invoke(External.ReverseEvent.CantReverse, string.Format("{0} cannot be reversed: {1} is left of transaction {2}", amount, left, payment[0]));
                return;
            }
            payment[2] = (reversed + amount).ToString(CultureInfo.InvariantCulture);
            // The reverse is recorded as reversed in full, so that it is not reversed itself.
            Approve(transactions, context.Mode == ReverseMode.Cancel ? "Отмена" : "Возврат", amount, amount, payment.Skip(3).ToArray());
        }

        private static List<string[]> Load()
        {
            return File.Exists(TransactionsFile) ? File.ReadAllLines(TransactionsFile).Select(line => line.Split(';')).ToList() : new List<string[]>();
        }

        // card: IIN, masked PAN, cardholder name, AID
        private void Approve(List<string[]> transactions, string operation, decimal amount, decimal reversed, string[] card)
        {
            var transaction = new Transaction
            {
                ID = Guid.NewGuid().ToString(),
                Operation = operation,
                Amount = amount,
                Invoice = (transactions.Count + 1).ToString(),
                Date = DateTime.Now,
                TerminalName = readerType + " " + port,
                Card = new Card { IIN = card[0], PANMasked = card[1] },
                CardholderName = card[2],
                AcquirerApprovalCode = new Random().Next(1000000).ToString("D6"),
                EMVData = new Dictionary<string, string> { { "AID", card[3] } }
            };
            TransactionStartedEvent?.Invoke(transaction.ID);
            transactions.Add(new[] { transaction.ID, amount.ToString(CultureInfo.InvariantCulture), reversed.ToString(CultureInfo.InvariantCulture) }.Concat(card).ToArray());
            File.WriteAllLines(TransactionsFile, transactions.Select(fields => string.Join(";", fields)));
            TransactionFinishedEvent?.Invoke(new PaymentResultContext { TransactionItem = transaction });
        }
    }
}
