/*
 * Drives a card pinpad through the SDK's singleton PaymentController from the command line and
 * reports each outcome through text files that another program reads. Main registers the SDK
 * callbacks and events, clears the log, then parses the options. A parsed run goes to
 * Initialization, which sets credentials and the COM reader, waits for the connection, authorizes,
 * and then starts a payment or refund. Results arrive later through the event handlers, which
 * write result_code.txt and result_description.txt (plus slip.txt for a finished transaction) and
 * end the process. The static authResult is set by Authorization and read again in
 * onPaymentFinished. Every exit shown uses code 0, so the outcome is carried only by the result
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommandLine;
using Ibox.Pro.SDK.External;
using Ibox.Pro.SDK.External.Context;
using Ibox.Pro.SDK.External.Entry;
using Ibox.Pro.SDK.External.Result;

namespace _2CanCLI
{

    /// <summary>
    /// All state is kept in static fields because the SDK callbacks below are static methods with
    /// no other way to reach it.
    /// </summary>
    internal class Program
    {

        /// <summary>
        /// Filled by CommandLineParser from the arguments. Leaving out any of the four required
        /// options sends control to HandleParseError instead of running an operation.
        /// </summary>
        public class Options
        {
            [Option('u', "username", Required = true, HelpText = "User for preprocessing.")]
            public string Username { get; set; }

            [Option('p', "password", Required = true, HelpText = "Password for user account")]
            public string Password { get; set; }

            [Option('o', "operation", Required = true, HelpText = "Operation for terminal")]
            public string Operation { get; set; }

            [Option('c', "com_port", Required = true, HelpText = "Pinpad's COM-port")]
            public string Port { get; set; }

            /// <summary>
            /// Left at 0 when omitted. The code treats 0 as "not supplied" and converts any other
            /// value to decimal before it reaches the SDK.
            /// </summary>
            [Option('a', "amount", Required = false, HelpText = "Amount for payment or returning.")]
            public double Amount { get; set; }

            /// <summary>
            /// Read only by the refund path and passed through unchanged, so it is null when the
            /// option is omitted.
            /// </summary>
            [Option('t', "transaction_id", Required = false, HelpText = "Transaction id for returning operation.")]
            public string TransactionId { get; set; }

            /// <summary>
            /// true selects ReverseMode.Cancel in Refund and false selects ReverseMode.Return.
            /// </summary>
            [Option('e', "emergency", Required = false, Default = false ,HelpText = "Return type of returning.")]
            public bool Emergency { get; set; }

            [Option('v', "verbose", Default = false ,HelpText = "Prints all messages to standard output.")]
            public bool Verbose { get; set; }
        }
        /// <summary>
        /// The same singleton that Authorization and Payment reach through
        /// PaymentController.Instance, so setup done here applies to those calls too.
        /// </summary>
        private static PaymentController paymentController = PaymentController.Instance;

        /// <summary>
        /// Stays null until Authorization runs. onPaymentFinished reads it later to print the
        /// account details.
        /// </summary>
        private static APIAuthResult authResult = null;
        private static List<LinkedCard> linkedCards;

        private static bool verbose = false;

        private static void Main(string[] args)
        {
            paymentController.ClientProductCode = "YOUR_CLIENT_PRODUCT_CODE";
            // The SDK calls these delegates to ask the application for a choice. They are set
            // before parsing, so they are in place before any payment can start.
            paymentController.SelectApplicationDelegate = new PaymentController.SelectApplicationCallback(onRequestSelectApplication);
            paymentController.ConfirmScheduleDelegate = new PaymentController.ConfirmScheduleCallback(onConfirmScheduleDelegate);
            paymentController.ScheduleCreationFailedDelegate = new PaymentController.ScheduleCreationFailedCallback(onScheduleCreationFailedDelegate);

            // The outcome of an operation is written and the process ended inside these handlers.
            // Subscribing before Enable is called means events raised while connecting are also
            // caught.
            paymentController.ReaderEvent += new PaymentController.ReaderEventHandler(onReaderEvent);
            paymentController.ErrorEvent += new PaymentController.ErrorEventHandler(onErrorEvent);
            paymentController.TransactionStartedEvent += new PaymentController.TransactionStartedEventHandler(onTransactionStarted);
            paymentController.TransactionFinishedEvent += new PaymentController.TransactionFinishedEventHandler(onPaymentFinished);
            paymentController.ReverseEvent += new PaymentController.ReverseEventHandler(onReverseEvent);

            // Each run starts with an empty log because log only appends. File.Delete does nothing
            // when the file does not exist.
            File.Delete("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\2can_cli.log");

            // The whole operation runs inside this call. WithNotParsed fires on a missing required
            // option or a value that cannot be converted.
            Parser.Default.ParseArguments<Options>(args)
                .WithParsed<Options>(opts => RunOptionsAndReturnExitCode(opts))
                .WithNotParsed<Options>((errs) => HandleParseError(errs));
            // Keeps the process alive after StartPayment or StartReverse returns so that the SDK
            // can deliver its events. The handlers normally end the process with Environment.Exit
            // before this read returns.
            Console.Read();
        }

        /// <summary>
        /// Despite its name, it returns nothing: it stores the verbose flag, echoes the options
        /// when verbose is set, and hands everything to Initialization.
        /// </summary>
        private static void RunOptionsAndReturnExitCode(Options opts)
        {
            verbose = opts.Verbose;
            if (verbose)
            {
                Console.WriteLine("username: " + opts.Username);
                Console.WriteLine("password: ***");
                Console.WriteLine("operation: " + opts.Operation);
                Console.WriteLine("port: " + opts.Port);
                Console.WriteLine("verbose: " + opts.Verbose);
                Console.WriteLine("emergency: " + opts.Emergency);
                if (opts.TransactionId != null)
                {
                    Console.WriteLine("tr id: " + opts.TransactionId);
                }
                // An amount of 0 is taken as "not given" and is not printed.
                if (opts.Amount != 0)
                {
                    Console.WriteLine("amount: " + opts.Amount);
                }
                Console.WriteLine("");    
            }

            Initialization(opts.Username, opts.Password, opts.Operation, opts.Port, opts.Amount, opts.TransactionId, opts.Emergency);
        }

        /// <summary>
        /// The order matters: credentials and reader type must be set before Connection enables the
        /// reader, and IsConnected is read only after its wait. The operation names are matched
        /// exactly, so "Payment" falls to the default branch.
        /// </summary>
        private static void Initialization(string Username, string Password, string Operation, string Port, double Amount, string TransactionId, bool Emergency)
        {
            paymentController.SetCredentials(Username, Password);
            // Port is the COM port name from the -c option, for example "COM3".
            paymentController.SetReaderType(ReaderType.RP05COM, Port);
            Connection();
            // When the pinpad is not connected, 254 is written and the process ends.
            if (paymentController.IsConnected)
            {
                // Because the connection is checked first, an unknown operation given with a
                // disconnected pinpad reports 254, not -1.
                switch (Operation)
                {
                    case "authorization":
                        Console.WriteLine("Authorization statement");
                        log("Authorization statement");
                        // For this operation, Authorization writes the success code itself and
                        // exits, so the break is reached only on paths that do not return.
                        Authorization(Operation);
                        break;
                    case "payment":
                        Console.WriteLine("Payment statement");
                        log("Payment statement");
                        Authorization(Operation);
                        // Runs only if Authorization did not exit, which means authorization
                        // succeeded. Payment returns as soon as the payment is started, and the
                        // result is written later by onPaymentFinished or an error or reader
                        // handler.
                        Payment(Amount);
                        break;
                    case "refund":
                        Console.WriteLine("Refund statement");
                        log("Refund statement");
                        Authorization(Operation);
                        Refund(Amount, TransactionId, Emergency);
                        break;
                    default:
                        Console.WriteLine("No such operation");
                        log("No such operation");
                        File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "-1", System.Text.Encoding.GetEncoding(1251));
                        File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "No such operation", System.Text.Encoding.GetEncoding(1251));
                        Environment.Exit(0);
                        break;
                }
            }
            else
            {
                File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "254", System.Text.Encoding.GetEncoding(1251));
                File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Pinpad Disconnected", System.Text.Encoding.GetEncoding(1251));
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Auth is called synchronously. Success means a non-null result with ErrorCode 0; anything
        /// else writes 252 and ends the process.
        /// </summary>
        private static void Authorization(string Operation)
        {
            authResult = PaymentController.Instance.Auth();

            if (authResult != null && authResult.ErrorCode == 0)
            {
                linkedCards = authResult.Account.LinkedCards;

                Console.WriteLine("Success authorization");
                log("Success authorization");
                // Only the standalone authorization operation stops here with 255. For payment and
                // refund, control returns to Initialization.
                if (Operation == "authorization")
                {
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "255", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "success authorization", System.Text.Encoding.GetEncoding(1251));
                    Environment.Exit(0);
                }
            }
            else
            {
                // A null result prints "null" in place of both the message and the code, for
                // example "AUTH ERROR : null(null)".
                Console.WriteLine(string.Format("AUTH ERROR : {0}({1})", (authResult == null ? "null" : authResult.ErrorMessage), (authResult == null ? "null" : authResult.ErrorCode.ToString())));
                log(string.Format("AUTH ERROR : {0}({1})", (authResult == null ? "null" : authResult.ErrorMessage), (authResult == null ? "null" : authResult.ErrorCode.ToString())));
                File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "252", System.Text.Encoding.GetEncoding(1251));
                File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "authorization error", System.Text.Encoding.GetEncoding(1251));
                Environment.Exit(0);
            }
        }

        private static void Connection()
        {
            paymentController.Enable();
            // Enable returns before the pinpad is ready, so the fixed 4-second wait gives the
            // reader time to connect; IsConnected is checked right after, and if it is still false
            // no operation runs and 254 is written.
            System.Threading.Thread.Sleep(4000);
        }

        /// <summary>
        /// Builds a rouble chip-card payment context and starts it. The amount is cast from double
        /// to decimal, so -a 150.5 becomes 150.5m. The description, receipt contacts and ExtID are
        /// fixed strings and are not taken from the options.
        /// </summary>
        private static void Payment(double amount)
        {
            PaymentController.Instance.SinglestepEMV = true;

            PaymentContext paymentContext = new PaymentContext();

            paymentContext.Amount = (decimal)amount;
            paymentContext.Currency = Currency.Rub;
            paymentContext.Description = "test payment";
            paymentContext.ReceiptEmail = "test@test.email";
            paymentContext.ReceiptPhone = "+71234567891";
            paymentContext.ExtID = "test CLI";
            paymentContext.Method = PaymentMethod.ICC;
            // Prints the delegate object, which shows its type name, not any payment data.
            Console.WriteLine(paymentController.SelectApplicationDelegate);
            paymentController.StartPayment(paymentContext);
        }

        /// <summary>
        /// Starts a reversal of the transaction named by transactionId. The outcome comes back
        /// through onPaymentFinished, onReverseEvent or onErrorEvent.
        /// </summary>
        private static void Refund(double amount, string transactionId, bool emergency)
        {
            ReverseMode reverseMode;
            if (emergency)
                reverseMode = ReverseMode.Cancel;
            else
                reverseMode = ReverseMode.Return;

            ReversePaymentContext reversePaymentContext;

            // With no -a option the amount is 0, and AmountToReverse is left null. With -a 200 it
            // becomes 200m.
            if (amount == 0)
            {
                reversePaymentContext = new ReversePaymentContext { TransactionID = transactionId, Mode = reverseMode, AmountToReverse = null, ReceiptEmail = null, ReceiptPhone = null, ExtID="test console app" };
            }
            else
            {
                reversePaymentContext = new ReversePaymentContext { TransactionID = transactionId, Mode = reverseMode, AmountToReverse = (decimal)amount, ReceiptEmail = null, ReceiptPhone = null, ExtID = "test console app" };
            }

            paymentController.StartReverse(reversePaymentContext);

            // Printed right after StartReverse returns, before any result event, for example
            // "RETURN PAYMENT : " followed by a new line and the id.
            Console.WriteLine(string.Format("{0} PAYMENT : {1} {2}", (reverseMode == ReverseMode.Cancel ? "CANCEL" : "RETURN"), Environment.NewLine, transactionId));
        }

        /// <summary>
        /// Writes -1 and "Parsing error" and exits. WriteAllLines ends each file with a line break,
        /// unlike the WriteAllText calls elsewhere, so a reader of these files should trim the
        /// text.
        /// </summary>
        private static void HandleParseError(IEnumerable<Error> errs)
        {
            if (verbose)
            {
                Console.WriteLine("Parsing error");
            }
            // The verbose field is still false here, because only a successful parse sets it.
            var result_codes = new List<string> { "-1" };
            var result_descriptions = new List<string> { "Parsing error" };

            File.WriteAllLines("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", result_codes, System.Text.Encoding.GetEncoding(1251));
            File.WriteAllLines("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", result_descriptions, System.Text.Encoding.GetEncoding(1251));
            Environment.Exit(0);
        }

        #region ------------------------------------  Callbacks -------------------------------------
        /// <summary>
        /// Answers false to the SDK whenever it reports that a schedule could not be created.
        /// </summary>
        private static bool onScheduleCreationFailedDelegate(PaymentError error, string description)
        {
            Console.WriteLine("onScheduleCreationFailedDelegate");
            return false;
        }

        /// <summary>
        /// Answers true for every schedule, whatever its steps and total.
        /// </summary>
        private static bool onConfirmScheduleDelegate(List<KeyValuePair<DateTime, decimal>> steps, decimal total)
        {
            Console.WriteLine("in confirm schedule delegate");
            return true;
        }

        /// <summary>
        /// Always chooses index 0, the first application in the list offered.
        /// </summary>
        private static int onRequestSelectApplication(List<string> apps)
        {
            Console.WriteLine("in request select application delegate");
            return 0;
        }

        private static void onTransactionStarted(string transactionID)
        {
            Console.WriteLine("Transaction " + transactionID + " started");
            log("Transaction " + transactionID + " started");
        }

        /// <summary>
        /// Handles three cases: a schedule item is only printed, a transaction item produces the
        /// slip and the 255 "Success" result, and any other result only prints a message. All three
        /// end the process, but only the transaction case writes result files.
        /// </summary>
        private static void onPaymentFinished(PaymentResultContext result)
        {
            List<string> SlipLines = new List<string>();

            if (result.ScheduleItem != null)
            {
                Console.WriteLine("PAYMENT FINISHED :");
                Console.WriteLine(result.ScheduleItem);
            }
            else if (result.TransactionItem != null)
            {
                Transaction transaction = result.TransactionItem;
                String emvInfo = String.Empty;

                if (transaction.EMVData != null)
                    foreach (String key in transaction.EMVData.Keys)
                        emvInfo += String.Format("{0}: {1}\n", key, transaction.EMVData[key]);
                Console.WriteLine("PAYMENT FINISHED : " + Environment.NewLine + transaction.ID);
                Console.WriteLine(transaction.Operation);
                Console.WriteLine(transaction.Amount);
                Console.WriteLine();
                // Prints the account details only when the stored authorization result is a
                // success.
                if (authResult != null && authResult.ErrorCode == 0)
                {
                    Console.WriteLine(authResult.Account.BankName);
                    Console.WriteLine(authResult.Account.ClientName);
                    Console.WriteLine(authResult.Account.ClientLegalName);
                    Console.WriteLine(authResult.Account.ClientPhone);
                    Console.WriteLine(authResult.Account.ClientWeb);
                }

                // The AID is logged as an empty string when there is no EMV data or it has no
                // "AID" key.
                log("AID: " + (transaction.EMVData != null && transaction.EMVData.ContainsKey("AID") ? transaction.EMVData["AID"] : ""));
                log("Код авторизации: " + transaction.AcquirerApprovalCode);

                if (transaction.EMVData != null)
                {
                    foreach (var item in transaction.EMVData)
                    {
                        log(string.Format("Key = {0}, Value = {1}", item.Key, item.Value));
                    }
                }
                // The slip text is in Russian and is stored in code page 1251 like the other
                // output files.
                SlipLines.Add("ЧЕК");
                SlipLines.Add("");
                SlipLines.Add(transaction.Operation);
                SlipLines.Add("");
                SlipLines.Add(string.Format("Номер чека: {0}", transaction.Invoice));
                SlipLines.Add(string.Format("Дата операции: \n{0}", transaction.Date));
                SlipLines.Add(string.Format("Терминал: {0}", transaction.TerminalName));
                // Each "*" in the masked PAN is replaced with " **** ", so "1234*5678" becomes
                // "1234 **** 5678".
                SlipLines.Add(string.Format("Карта: {0}\n      {1}", transaction.Card.IIN, transaction.Card.PANMasked.Replace("*", " **** ")));
                SlipLines.Add(string.Format("Клиент: {0}", transaction.CardholderName));
                SlipLines.Add(string.Format("Сумма: {0} руб", transaction.Amount));
                SlipLines.Add("");
                // The fee line is fixed at 0.00 and is not taken from the transaction.
                SlipLines.Add(string.Format("Комиссия: 0.00 руб"));
                SlipLines.Add("");
                SlipLines.Add("ОДОБРЕНО");
                SlipLines.Add(string.Format("Код авторизации {0}", transaction.AcquirerApprovalCode));
                SlipLines.Add(string.Format("AID {0}", (transaction.EMVData != null && transaction.EMVData.ContainsKey("AID") ? transaction.EMVData["AID"] : "")));
                SlipLines.Add("");
                SlipLines.Add("");
                SlipLines.Add("___________________________________");
                SlipLines.Add("Подпись клиента");
                SlipLines.Add("");
                SlipLines.Add("");
                SlipLines.Add("___________________________________");
                SlipLines.Add("Подпись кассира");
                SlipLines.Add("");
                SlipLines.Add(string.Format("Транзакция: \n{0}", transaction.ID));

                // The slip is written before the result code. So when a reader sees 255 from this
                // handler, slip.txt already holds the slip for this transaction.
                File.WriteAllLines("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\slip.txt", SlipLines, System.Text.Encoding.GetEncoding(1251));
                File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "255", System.Text.Encoding.GetEncoding(1251));
                File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Success", System.Text.Encoding.GetEncoding(1251));

                if (verbose)
                {
                    // In verbose mode the whole slip is also appended to the log after the result
                    // files are written.
                    File.AppendAllLines("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\2can_cli.log", SlipLines, System.Text.Encoding.GetEncoding(1251));
                }
            }
            else
                Console.WriteLine("Payment finished");
            Environment.Exit(0);
        }


        /// <summary>
        /// Matches on the enum name as a string. Every branch writes a code and description and
        /// ends the process, so each reverse event is final. "reverse event error" is logged for
        /// every event that arrives here.
        /// </summary>
        private static void onReverseEvent(ReverseEvent reverseEvent, string description)
        {
            Console.WriteLine(reverseEvent.ToString());
            var re = reverseEvent.ToString();
            log("reverse event error");
            log(reverseEvent.ToString() + " " + description);
            switch (re)
            {
                case "TransactionNotFound":
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "250", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Transaction not found", System.Text.Encoding.GetEncoding(1251));
                    log("Transaction not found");
                    Environment.Exit(0);
                    break;
                case "InvalidInputType":
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "249", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Invalid input type", System.Text.Encoding.GetEncoding(1251));
                    log("Invalid input type");
                    Environment.Exit(0);
                    break;
                case "CantReverse":
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "248", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Cant reverse", System.Text.Encoding.GetEncoding(1251));
                    log("Cant reverse");
                    Environment.Exit(0);
                    break;
                // Reverse events without their own code are written as 248, with the event's name as
                // the description.
                default:
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "248", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", re, System.Text.Encoding.GetEncoding(1251));
                    log(re);
                    Environment.Exit(0);
                    break;
            }
        }

        /// <summary>
        /// Writes the PaymentError's numeric value as the code and its name as the description. An
        /// enum value of 5, for example, is written as "5".
        /// </summary>
        private static void onErrorEvent(PaymentError error, string description)
        {
            Console.WriteLine((int)error);
            Console.WriteLine(error);
            File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", ((int)error).ToString(), System.Text.Encoding.GetEncoding(1251));
            File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", error.ToString(), System.Text.Encoding.GetEncoding(1251));
            Environment.Exit(0);
        }

        /// <summary>
        /// Only three reader events change the result files; every other event is just logged and
        /// the process keeps waiting.
        /// </summary>
        private static void onReaderEvent(ReaderEvent readerEvent)
        {
            Console.WriteLine(readerEvent.ToString());
            var re = readerEvent.ToString();
            switch (re)
            {
                case "Disconnected":
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "254", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Pinpad Disconnected", System.Text.Encoding.GetEncoding(1251));
                    log("Pinpad disconnected");
                    // While a payment is in progress, the process keeps running after a
                    // disconnect. A later handler can then overwrite the 254 already written.
                    if (paymentController.IsPaymentInProgress == false)
                    {
                        Environment.Exit(0);
                    }
                    break;
                case "PaymentCanceled":
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "253", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Payment Canceled", System.Text.Encoding.GetEncoding(1251));
                    log("Payment Canceled");
                    Environment.Exit(0);
                    break;
                case "CardTimeout":
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_code.txt", "251", System.Text.Encoding.GetEncoding(1251));
                    File.WriteAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\result_description.txt", "Card Timeout", System.Text.Encoding.GetEncoding(1251));
                    log("Card Timeout");
                    Environment.Exit(0);
                    break;
                default:
                    log(re);
                    break;
            }
        }

        /// <summary>
        /// Opens, appends to and closes the log on every call. Lines end with "\n", not
        /// Environment.NewLine, and are written in code page 1251.
        /// </summary>
        private static void log(string message)
        {
            File.AppendAllText("C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\2can_cli.log", message + "\n", System.Text.Encoding.GetEncoding(1251));
        }
        #endregion

    }

}
