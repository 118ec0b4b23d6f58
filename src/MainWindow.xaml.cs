/*
 * Drives a transaction authorization window. A worker fetches the transaction's HTML preview from
 * the bank web service, using the client certificate that App finds, then shows it and lets the
 * user accept or deny it. Accepting signs the raw preview bytes as CMS on a new thread and posts
 * the signature through userAction with action 0. Denying posts action 1 from the UI thread and
 * sends no signature. Methods that touch the UI re-post themselves through the Dispatcher when
 * called off the UI thread, then run under lock(this). State is shared through App statics and the
 * m_htmlRaw and m_wsYourbank fields, so GetTransactionHTML is expected to run before either
 * action.
 */
using System;
using System.Windows;
using ATran.YourBank;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Threading;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;

namespace ATran
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Metoda pro podepisování dat včetně obcházení cache pinu
        private byte[] SignData()
        {
            // Any exception from finding the certificate, signing or clearing the PIN is caught
            // below, reported, closes the window and makes the method return null.
            try
            {
                // The certificate is looked up again on every signing; if none is found, null goes
                // back without a message and SendSignedTransaction then sends nothing.
                if (!App.FindCertificate())
                    return null;

                // The bytes signed are the htmlPreview bytes exactly as the service returned them,
                // not the UTF-8 string decoded for display.
                ContentInfo contentInfo = new ContentInfo(m_htmlRaw);

                // With this constructor the content is embedded, so the encoded result carries
                // both the preview and the signature.
                SignedCms signedCms = new SignedCms(contentInfo);
                App.m_cmsSigner = new CmsSigner(App.m_Cert);

                WriteToLogs("Podepsání dat certifikátem: " + App.m_Cert.SerialNumber);
                // With silent set to false the provider may show its own prompt, such as for the
                // PIN, while signing on this worker thread.
                signedCms.ComputeSignature(App.m_cmsSigner, false); // Datum neobdržím. Prompt se zobrazí při podepisování dat

                byte[] signedData = signedCms.Encode();
                if (signedData != null)
                {
                    // The whole signed message goes in Base64 to the text box and, when enabled,
                    // to the log file.
                    WriteToLogs("Podepsaná data: " + Convert.ToBase64String(signedData));
                }
                else
                    WriteToLogs("Podepsaná data: null");

                #region obejiti cache pinu
                /// obejiti cache pinu - pokud je pin v uživatelské cache, tak je odstraníme
                uint uiKeyExchangePin = 32;
                // These two values are passed below as provider parameter IDs; the variable names
                // tie them to the signature PIN and the key-exchange PIN.
                uint uiSignaturePin = 33;
                IntPtr csp = IntPtr.Zero;
                // PIN clearing runs only when App.Cache_PIN is false, and only after the signature
                // is already computed, so it affects the next signing, not this one.
                if (!App.Cache_PIN)
                {
                    WriteToLogs("Název kontejneru: " + App.m_ProviderInfo.pwszContainerName);
                    // Opens the key container that App.m_ProviderInfo names, with the provider
                    // name and type stored beside it and flags 0.
                    if (!PInvoke.CryptAcquireContext(ref csp, App.m_ProviderInfo.pwszContainerName, App.m_ProviderInfo.pwszProvName, App.m_ProviderInfo.dwProvType, 0))
                    {
                        WriteToLogs("Chyba: Vytvoření kontextu pro CSP " + App.m_ProviderInfo.pwszProvName + " se nezdařilo");
                        // The error is only logged; signedData is still returned below, so a
                        // failure here does not stop the transaction from being sent.
                        int iErrCode = Marshal.GetLastWin32Error();
                        WriteToLogs("Kód chyby: " + iErrCode);
                        Exception ex = Marshal.GetExceptionForHR(iErrCode);
                        if(ex != null)
                        {
                            WriteToLogs("Message: " + ex.Message);
                            if (ex.InnerException != null)
                                WriteToLogs("Inner: " + ex.InnerException.Message);
                        }
                    }
                    else
                    {
                        // Each PIN parameter is set with null data and flags 0, which is the step
                        // the region comment relies on; the return values are not checked.
                        PInvoke.CryptSetProvParam(csp, uiSignaturePin, null, 0u);
                        PInvoke.CryptSetProvParam(csp, uiKeyExchangePin, null, 0u);
                    }

                    // csp stays IntPtr.Zero when acquiring failed, so a context is released only
                    // when one was opened.
                    if (csp != IntPtr.Zero)
                        PInvoke.CryptReleaseContext(csp, 0);
                }

                #endregion

                return signedData;
            }
            catch (Exception ex)
            {
                WriteToLogs("Data transakce " + App.m_transactionID + " se nepodařilo elektronicky podepsat. Podrobnosti o chybě:" + ex.Message);
                string message = "Data transakce " + App.m_transactionID + " se nepodařilo elektronicky podepsat. Podrobnosti o chybě:" + ex.Message;
                // p_Close is true, so after the message the log is closed and the window closes.
                ShowErrorMessage(message, false, true);
                return null;
            }
        }

        private void FindProcessForUser(string sUser)
        {
            // Queries every process through WMI; a process whose ExecutablePath comes back null is
            // skipped by the check below.
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process");
            ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
            foreach (ManagementObject managementObject in managementObjectCollection)
            {
                if (managementObject["ExecutablePath"] != null)
                {
                    string executablePath = managementObject["ExecutablePath"].ToString();
                    // The match is a case-sensitive substring test on the full path, so any
                    // executable whose path contains ATran passes.
                    if (!executablePath.Contains("ATran"))
                    {
                        continue;
                    }

                    string[] owner = new string[2];
                    // GetOwner fills the array with its out parameters, the user name first, which
                    // the next line pairs with the file name, for example "ATran.exe: user".
                    managementObject.InvokeMethod("GetOwner", owner);
                    string processOwner = String.Format("{0}: {1}", Path.GetFileName(executablePath), owner[0]);
                }
            }
        }

        // Získání informací o transakci
        private string GetTransactionHTML()
        {
            // Cleared first so that a failed fetch never leaves an earlier preview for SignData to
            // sign.
            m_htmlRaw = null;
            string htmlContent = null;

            // Nastavím dočasnou HTML stránku o probíhající akci
            ShowHTMLMessage("<html><head><meta charset=\"UTF-8\"></head><body><div style=\"color: #005593; font-size: 15px; font-family: Segoe UI\">Zjišťuji informace o transakci...</div></body></html>", false);

            GetTransactionRequest transactionRequest = null;

            try
            {
                // Vyhledám certifikát, ze kterého exraktuji informaci deviceId
                if (App.m_deviceId == null)
                {
                    WriteToLogs("Zahájení vyhledání certifikátu");
                    // The certificate search and deviceId extraction happen only while
                    // App.m_deviceId is null; later calls reuse both, so App.m_Cert must already
                    // be set whenever m_deviceId is.
                    if (!App.FindCertificate())
                    {
                        WriteToLogs("Nebyl nalezen platný certifikát s vystavitelem " + App.m_Cert_Issuer);
                        return null;
                    }
                    
                    WriteToLogs("Certifikát nalezen");
            
                    // deviceId is the CN taken from the certificate subject; a null or empty
                    // result stops here with an error box.
                    App.m_deviceId = App.GetCN(App.m_Cert.Subject);

                    if (string.IsNullOrEmpty(App.m_deviceId))
                    {
                        string message = "Nepodařilo se zjistit deviceId z CN certifikátu. Předmět: " + App.m_Cert.Subject;
                        MessageBox.Show(message, "Autorizační požadavek", MessageBoxButton.OK, MessageBoxImage.Error);
                        WriteToLogs(message);
                        return null;
                    }
                }
            
                WriteToLogs("Zjištěno deviceId z CN certifikátu: " + App.m_deviceId);

                // Vytvoření a zprávy pro získání informací o transakci
                transactionRequest = new GetTransactionRequest();
                transactionRequest.deviceId = App.m_deviceId;
                transactionRequest.transactionId = App.m_transactionID;
                transactionRequest.userName = App.m_nickname;

                // Shows the window before the network call, while the placeholder page from above
                // is still displayed with both buttons disabled.
                SetVisibility(true);

                WriteToLogs("Zjišťuji informace o transakci č. " + transactionRequest.transactionId);

                // The handler goes on the static ServicePointManager, so it applies to every HTTPS
                // connection in the process.
                ServicePointManager.ServerCertificateValidationCallback += ServerCertCheck;

                // A new client replaces any earlier one on each call, and App.m_CASE_URL overrides
                // the URL it took from Settings.
                WSYourBank = new CaseMobileServiceAo();
                m_wsYourbank.Url = App.m_CASE_URL;
                m_wsYourbank.Credentials = CredentialCache.DefaultCredentials;

                // Only this client gets the certificate attached; SendSignedTransaction and
                // btnDeny_Click reuse it through WSYourBank, whereas a client built lazily by the
                // getter carries none.
                WSYourBank.ClientCertificates.Add(App.m_Cert);

                WriteToLogs("URL: " + m_wsYourbank.Url);

                // Získání informací o transakci
                GetTransactionResponse transactionResponse = WSYourBank.getTransaction(transactionRequest);

                WriteToLogs("Návratový kód metody getTransaction: " + transactionResponse.result.code.ToString());
                WriteToLogs("Návratová zpráva: " + transactionResponse.result.message);
                // m_htmlRaw is set only when the code is 0. Any other code leaves it null, which
                // ContentInfo refuses, so SignData then shows an error and signs nothing.
                if (transactionResponse.result.code == 0)
                {
                    m_htmlRaw = transactionResponse.htmlPreview;

                    // If htmlPreview is null, GetString throws and the catch below reports it;
                    // otherwise the decoded page is shown with both buttons enabled.
                    htmlContent = System.Text.Encoding.UTF8.GetString(transactionResponse.htmlPreview);
                    ShowHTMLMessage(htmlContent, true);
                }
                else
                {
                    // p_Hide is true, so the window is hidden after the message but not closed.
                    ShowErrorMessage("Nepodařilo se získat informace o transakci " + App.m_transactionID + ". Podrobnosti o chybě: " + transactionResponse.result.message, true, false);
                    return null;
                }
            }
            catch (Exception ex)
            {
                WriteToLogs("Chyba GetTransactionHTML: " + ex.Message);

                string innerMessage = "";
                if (ex.InnerException != null)
                    innerMessage = ex.InnerException.Message;
                // Neither hides nor closes, so the window stays open on the placeholder page with
                // disabled buttons.
                ShowErrorMessage(ex.Message + " " + innerMessage, false, false);
                return null;
            }
            
            // Returns the decoded HTML on success and null on every failure path.
            return htmlContent;
        }

        // Callback na ověření certifikátu při SSL komunikaci
        private bool ServerCertCheck(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // Any SslPolicyErrors flag, such as a name mismatch or a chain error, rejects the
            // server certificate and fails the connection.
            return error == SslPolicyErrors.None;
        }

        // Odeslání podepsaných dat na LB
        private void SendSignedTransaction()
        {
            // Vytvoření datové zprávy pro potvrzení transakce
            UserActionRequest userActionRequest = new UserActionRequest();
            // deviceId, transaction ID and nickname come from App, so GetTransactionHTML must have
            // filled m_deviceId first.
            userActionRequest.deviceId = App.m_deviceId;
            // Local time of this machine, taken before signing and so before any PIN prompt.
            userActionRequest.deviceTime = DateTime.Now;
            // Signing comes first; a null signature, from a missing certificate or a handled
            // error, ends the method with nothing sent.
            userActionRequest.signature = SignData();

            if (userActionRequest.signature == null)
                return;

            // Accept sends signatureType 1 and userAction 0, while btnDeny_Click sends userAction
            // 1 and no signature.
            userActionRequest.signatureType = 1;
            userActionRequest.userAction = 0;
            userActionRequest.transactionId = App.m_transactionID;
            userActionRequest.userName = App.m_nickname;

            // Odeslání požadavku na autorizaci transakce
            WriteToLogs("Odeslání podepsaného HTML");
            try
            {
                UserActionResponse userActionResponse = WSYourBank.userAction(userActionRequest);

                WriteToLogs("Návratový kód metody userAction: " + userActionResponse.result.code.ToString());
                WriteToLogs("Návratová zpráva: " + userActionResponse.result.message);

                // Code 0 hides the window without a message and leaves it open, while any other
                // code shows the message and closes it. From this worker thread ShowErrorMessage
                // is only queued, so the method returns at once.
                if (userActionResponse.result.code == 0)
                    ShowErrorMessage("", true, false);
                else
                    ShowErrorMessage("Chyba při zpracování transakce " + App.m_transactionID + ": " + userActionResponse.result.message, false, true);
            }
            catch (Exception ex)
            {
                // A failed call is shown and closes the window like an error code; an exception
                // left on this worker thread would end the process.
                WriteToLogs("Chyba userAction: " + ex.Message);
                ShowErrorMessage("Chyba při zpracování transakce " + App.m_transactionID + ": " + ex.Message, false, true);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
  
        }

        /// <summary>
        /// Entry point for a worker thread: the preview is fetched off the UI thread and the
        /// result, null on failure, is kept in m_sHTML.
        /// </summary>
        public void DoWorkThreadGetHTML()
        {
            
            m_sHTML = GetTransactionHTML();
        }

        public delegate void SetVisibilityCallBack(bool p_Visible);

        // Metoda volaná z jiného vlákna pro nastavení viditelnosti okna
        public void SetVisibility(bool p_Visible)
        {
            // Off the UI thread the call is queued with BeginInvoke and returns at once; the
            // queued call then runs with access and takes the else branch.
            if (!this.CheckAccess())
            {
                SetVisibilityCallBack callBack = new SetVisibilityCallBack(SetVisibility);
                this.Dispatcher.BeginInvoke(callBack, p_Visible);
            }
            else
            {
                lock(this)
                {
                    try
                    {
                        if (p_Visible)
                        {
                            // Turning Topmost on and then off brings the window in front of others
                            // without leaving it always on top; passing false does nothing.
                            window.Topmost = true;
                            window.Visibility = Visibility.Visible;
                            window.WindowState = WindowState.Normal;
                            window.Focus();
                            window.Topmost = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteToLogs(ex.Message);
                    }
                }
            }
        }


        public delegate void ShowHTMLMessageCallBack(string p_HTML, bool p_EnableAction);

        // Metoda volaná z jiného vlákna pro zobrazení zprávy
        public void ShowHTMLMessage(string p_HTML, bool p_EnableAction)
        {
            // Same re-posting pattern as SetVisibility, but keyed on the browser control's thread.
            if (!browser.CheckAccess())
            {
                ShowHTMLMessageCallBack callBack = new ShowHTMLMessageCallBack(ShowHTMLMessage);
                this.Dispatcher.BeginInvoke(callBack, p_HTML, p_EnableAction);
            }
            else
            {
                lock(this)
                {
                    try
                    {
                        window.Topmost = true;
                        window.Visibility = Visibility.Visible;
                        window.WindowState = WindowState.Normal;
                        window.Focus();
                        window.Topmost = false;

                        // Nastavím HTML stránku
                        browser.NavigateToString(p_HTML);
                        
                        // The buttons follow p_EnableAction, so the placeholder page (false) can't
                        // be accepted and the real preview (true) can.
                        if (!p_EnableAction)
                        {
                            btnAccept.IsEnabled = false;
                            btnDeny.IsEnabled = false;
                        }
                        else
                        {
                            btnAccept.IsEnabled = true;
                            btnDeny.IsEnabled = true;

                            WriteToLogs("HTML zobrazeno");
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteToLogs(ex.Message);
                    }
                }
            }
        }

        public delegate void ShowErrorMessageCallBack(string p_Message, bool p_Hide, bool p_Close);

        // Metoda volaná z jiného vlákna pro zobrazení zprávy
        public void ShowErrorMessage(string p_Message, bool p_Hide, bool p_Close)
        {
            // Same re-posting pattern; a caller on a worker thread carries on before the box is
            // shown.
            if (!this.CheckAccess())
            {
                ShowErrorMessageCallBack callBack = new ShowErrorMessageCallBack(ShowErrorMessage);
                this.Dispatcher.BeginInvoke(callBack, p_Message, p_Hide, p_Close);
            }
            else
            {
                lock(this)
                {
                    try
                    {
                        // An empty message skips the box, which lets callers just hide the window
                        // after success with ("", true, false).
                        if (!string.IsNullOrEmpty(p_Message))
                            MessageBox.Show(p_Message, "Autorizační požadavek", MessageBoxButton.OK, MessageBoxImage.Error);

                        if (p_Hide)
                        {
                            window.Visibility = Visibility.Hidden;
                        }

                        // Closes the logger before the window; window_Closed then logs only when
                        // Logger.Current.writer is still non-null.
                        if (p_Close)
                        {
                            Logger.Current.Close();
                            this.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteToLogs(ex.Message);
                    }
                }
            }
        }
        public delegate void WriteToLogsCallBack(string p_sMessage);

        public void WriteToLogs(string p_sMessage)
        {
            // Unlike the other helpers, this checks and posts through tbMessage's dispatcher.
            if (!tbMessage.Dispatcher.CheckAccess())
            {
                WriteToLogsCallBack callBack = new WriteToLogsCallBack(WriteToLogs);
                tbMessage.Dispatcher.BeginInvoke(callBack, p_sMessage);
            }
            else
            {
                lock(this)
                {
                    // File logging depends on App.m_writeToLogFile, but the text box gets every
                    // line.
                    if (App.m_writeToLogFile)
                    {
                        try
                        {
                            Logger.Current.Log(p_sMessage);
                        }
                        catch (Exception ex)
                        {
                            // File logging is switched off before the nested call, so that call
                            // only appends to tbMessage and can't recurse again. lock(this) is
                            // reentrant on the same thread, so it does not block.
                            App.m_writeToLogFile = false;
                            WriteToLogs("Chyba zápisu do souboru " + Logger.LogPath + ": " + ex.Message);
                        }
                    }

                    tbMessage.AppendText(p_sMessage + "\r\n");
                    // Any line containing the text Exception, for example an exception message,
                    // also pops up an error box.
                    if(p_sMessage.Contains("Exception"))
                        MessageBox.Show(p_sMessage, "Autorizační požadavek", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Shared service client, replaced in GetTransactionHTML, created lazily by WSYourBank and
        /// used for both userAction calls.
        /// </summary>
        public CaseMobileServiceAo m_wsYourbank = null;
        
        // Wrapper pro vytvoření webové služby s využitím klientského certifikátu
        public CaseMobileServiceAo WSYourBank
        {
            get
            {
                // A client created here has the configured URL and default credentials but no
                // client certificate.
                if (m_wsYourbank == null)
                {
                    m_wsYourbank = new CaseMobileServiceAo();
                    m_wsYourbank.Url = App.m_CASE_URL;
                    m_wsYourbank.Credentials = CredentialCache.DefaultCredentials;
                }
                return m_wsYourbank;
            }
            set{ m_wsYourbank = value; }
        }
    
        /// <summary>
        /// Raw preview bytes from getTransaction, null until a fetch returns code 0 and reset at
        /// the start of every fetch.
        /// </summary>
        private byte[] m_htmlRaw = null;

        /// <summary>
        /// Result of the background fetch: decoded HTML or null.
        /// </summary>
        private string m_sHTML = null;

        public MainWindow()
        {
            InitializeComponent();
            // Starts collapsed at 0.77 of the XAML height with details hidden; for example 600
            // becomes 462, and Hyperlink_Click turns it back into 600.
            Height = Height * 0.77;
            pnlDetails.Visibility = Visibility.Hidden;
            linkDetails.Visibility = Visibility.Visible;
            
        }

        private void window_Closed(object sender, EventArgs e)
        {
            // Only logs and closes when Logger.Current.writer is non-null.
            if (Logger.Current.writer != null)
            {
                WriteToLogs("Ukončení aplikace ATran");
                Logger.Current.Close();
            }
        }

        private void btnDeny_Click(object sender, RoutedEventArgs e)
        {
            WriteToLogs("Zamítnutí požadavku uživatelem");
            WriteToLogs("deviceId: " + App.m_deviceId);
            WriteToLogs("transactionID: " + App.m_transactionID);
            WriteToLogs("nickname: " + App.m_nickname);

            // Denial runs on the UI thread and sends no signature, so the ShowErrorMessage calls
            // below run inline and the window waits for the service to answer.
            UserActionRequest userActionRequest = new UserActionRequest();
            userActionRequest.deviceId = App.m_deviceId;
            userActionRequest.deviceTime = DateTime.Now;
            userActionRequest.userAction = 1;
            userActionRequest.transactionId = App.m_transactionID;
            userActionRequest.userName = App.m_nickname;

            // Odeslání požadavku na autorizaci transakce
            try
            {
                UserActionResponse userActionResponse = WSYourBank.userAction(userActionRequest);

                WriteToLogs("Návratový kód metody userAction: " + userActionResponse.result.code.ToString());
                WriteToLogs("Návratová zpráva: " + userActionResponse.result.message);

                if (userActionResponse.result.code == 0)
                    ShowErrorMessage("", true, false);
                else
                    ShowErrorMessage("Chyba při odmítnutí transakce " + App.m_transactionID + ": " + userActionResponse.result.message, false, true);
            }
            catch (Exception ex)
            {
                WriteToLogs("Chyba userAction: " + ex.Message);
                ShowErrorMessage("Chyba při odmítnutí transakce " + App.m_transactionID + ": " + ex.Message, false, true);
            }

            // The window closes here whatever the outcome, including after the success path only
            // hid it.
            Close();
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the thread starts so a second click cannot send a second signed
            // request; deny stays enabled, and nothing re-enables accept.
            btnAccept.IsEnabled = false;

            // A new Thread is a foreground thread by default, so the process stays alive until the
            // request finishes, even if the window closes.
            Thread workThread = new Thread(SendSignedTransaction);
            workThread.Start();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Reverses the 0.77 collapse; a window 462 high becomes 462 / 0.77 = 600.
            Height = Height * (1 / 0.77);
            pnlDetails.Visibility = Visibility.Visible;
            linkDetails.Visibility = Visibility.Hidden;
        }

        private void linkDetailsHide_LinkClicked(object sender, RoutedEventArgs e)
        {
            // Same collapse as in the constructor, so repeated toggling returns to the same two
            // heights.
            Height = Height * 0.77;
            pnlDetails.Visibility = Visibility.Hidden;
            linkDetails.Visibility = Visibility.Visible;
        }

        private void browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }
    }
}
