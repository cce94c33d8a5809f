/*
 * Runs Program.exe end to end under mono and checks the files and log it leaves, with the SDK in
 * stubs reading the pinpad from the COM3 text file. Each test builds a Register, which seeds a
 * fresh folder with scripted pinpad lines and one account. The test then runs the program there
 * with command-line options and reads the outcome files back. Sign-in, payment and refund tests
 * pin down the numeric result code the program writes for each pinpad, processing and reversal
 * outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Ibox.Pro.SDK.External;
using Xunit;

namespace _2CanCLI.Tests
{
    // The cash register's side: a fresh working folder with the pinpad file COM3 and one account,
    // Program.exe run there under mono with its input closed, and the result files it leaves.
    internal class Register
    {
        /// <summary>
        /// A random name under the temp folder gives each Register its own working folder, so the
        /// transactions file left by one test never feeds another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Register(params string[] pinpad)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(Path.Combine(Folder, "COM3"), pinpad);
            // The fields are in the order Auth splits them: login, password, bank, client name,
            // legal name, phone and web. The -u shop -p secret options in Run match the first two.
            File.WriteAllText(Path.Combine(Folder, "ibox_accounts.txt"), "shop;secret;Bank;Shop;Shop LLC;+70000000000;shop.test\n");
        }

        public string Run(string options, string password = "secret")
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe");
            // The password is the only credential that varies. The process starts in Folder, so -c
            // COM3 points the SDK at the pinpad file written by the constructor.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" -u shop -p " + password + " -c COM3 " + options)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // Input is closed at once, so any read of standard input by the program gets end
                // of stream instead of waiting.
                process.StandardInput.Close();
                // Output is drained before WaitForExit, so a child that fills the pipe buffer
                // cannot leave both processes waiting on each other.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public string Read(string name)
        {
            // Path.Combine keeps only the second part when that part is rooted, as this path is on
            // Windows. Under mono on Unix the backslashes are ordinary characters, so the whole
            // string becomes one file name inside Folder.
            string path = Path.Combine(Folder, "C:\\ProgramData\\GARREVIK\\Garrevik_Kassa\\lib\\native\\" + name);
            // Code page 1251 decodes the Cyrillic slip text. Null stands for a file the program
            // did not write, which the payment tests assert for slip.txt.
            return File.Exists(path) ? File.ReadAllText(path, Encoding.GetEncoding(1251)) : null;
        }
    }

    public class AuthorizationTests
    {
        [Theory]
        [InlineData("secret", "255", "success authorization")]
        [InlineData("wrong", "252", "authorization error")]
        public void SignInWritesItsOutcome(string password, string code, string description)
        {
            var register = new Register();
            register.Run("-o authorization", password);
            // Sign-in outcomes are compared with no trailing line break, unlike the parsing error
            // below.
            Assert.Equal(code, register.Read("result_code.txt"));
            Assert.Equal(description, register.Read("result_description.txt"));
        }

        [Fact]
        public void MissingOperationIsAParsingError()
        {
            var register = new Register();
            register.Run("");
            // A run without -o fails at option parsing, and here both files end with a newline.
            Assert.Equal("-1" + Environment.NewLine, register.Read("result_code.txt"));
            Assert.Equal("Parsing error" + Environment.NewLine, register.Read("result_description.txt"));
        }

        [Fact]
        public void UnknownOperationIsLoggedAndWritesMinusOne()
        {
            var register = new Register();
            Assert.Contains("No such operation", register.Run("-o sale"));
            Assert.Equal("-1", register.Read("result_code.txt"));
            Assert.Equal("No such operation", register.Read("result_description.txt"));
            Assert.Contains("No such operation", register.Read("2can_cli.log"));
        }
    }

    public class PaymentTests
    {
        [Fact]
        public void VerbosePaymentWritesSlipAndCopiesItIntoTheLog()
        {
            // Two comma-separated AIDs make the SDK call SelectApplicationDelegate. The slip
            // showing the first AID means the program answers with index 0.
            var register = new Register("CardInserted", "4276550012341234;IVAN PETROV;A0000000031010,A0000000041010");
            Assert.Contains("amount: 100.5", register.Run("-o payment -a 100.5 -v"));
            string slip = register.Read("slip.txt");
            // The SDK masks this PAN as 4276*1234, so the spaced form comes from the program's own
            // slip layout.
            Assert.Contains("4276 **** 1234", slip);
            Assert.Contains("Сумма: 100.5 руб", slip);
            Assert.Contains("ОДОБРЕНО", slip);
            Assert.Contains("AID A0000000031010", slip);
            Assert.Equal("255", register.Read("result_code.txt"));
            Assert.Equal("Success", register.Read("result_description.txt"));
            // With -v the whole slip is the last text written to the log.
            Assert.EndsWith(slip, register.Read("2can_cli.log"));
        }

        [Theory]
        [InlineData("100", "PaymentCanceled", 253)]
        [InlineData("100", "CardTimeout", 251)]
        [InlineData("100", "Disconnected", (int)PaymentError.ReaderDisconnected)]
        [InlineData("0", "4276550012341234;IVAN PETROV;A0000000031010", (int)PaymentError.InvalidAmount)]
        public void PinpadAndProcessingOutcomesWriteTheirCode(string amount, string pinpad, int code)
        {
            var register = new Register(pinpad);
            register.Run("-o payment -a " + amount);
            Assert.Equal(code.ToString(), register.Read("result_code.txt"));
            // None of these outcomes approves a transaction, so no slip may appear.
            Assert.Null(register.Read("slip.txt"));
        }

        [Fact]
        public void MissingPinpadWritesDisconnected()
        {
            var register = new Register();
            // Without the COM3 file, Enable leaves IsConnected false, and the program writes 254.
            File.Delete(Path.Combine(register.Folder, "COM3"));
            register.Run("-o payment -a 100");
            Assert.Equal("254", register.Read("result_code.txt"));
        }
    }

    public class RefundTests
    {
        [Fact]
        public void ReturnThenCancelReverseThePaymentOnce()
        {
            var register = new Register("4276550012341234;IVAN PETROV;A0000000031010");
            register.Run("-o payment -a 100");
            // The last line of the payment slip is taken as the transaction ID.
            string id = register.Read("slip.txt").Trim().Split('\n').Last();

            register.Run("-o refund -a 40 -t " + id);
            Assert.Equal("255", register.Read("result_code.txt"));
            Assert.Contains("Возврат", register.Read("slip.txt"));
            Assert.Contains("Сумма: 40 руб", register.Read("slip.txt"));

            // -e cancels without an amount, so the SDK reverses what is left: 100 - 40 = 60.
            register.Run("-o refund -e -t " + id);
            Assert.Equal("255", register.Read("result_code.txt"));
            Assert.Contains("Отмена", register.Read("slip.txt"));
            Assert.Contains("Сумма: 60 руб", register.Read("slip.txt"));

            // Now 0 is left, so any further reverse is CantReverse, written as 248.
            register.Run("-o refund -t " + id);
            Assert.Equal("248", register.Read("result_code.txt"));
        }

        /// <summary>
        /// An unknown ID gives TransactionNotFound, written as 250. No -t at all gives
        /// InvalidInputType, written as 249.
        /// </summary>
        [Theory]
        [InlineData("-t unknown", "250")]
        [InlineData("", "249")]
        public void RefundRefusalsWriteTheirCode(string transaction, string code)
        {
            var register = new Register();
            register.Run("-o refund " + transaction);
            Assert.Equal(code, register.Read("result_code.txt"));
        }
    }
}
