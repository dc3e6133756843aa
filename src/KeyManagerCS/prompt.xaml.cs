/*
 * Shows a modal WPF dialog that asks for a user ID and password to unlock a certificate. The
 * constructor reads JSON input to choose the guide text and to prefill the user ID, and sets every
 * label from localized resources. The caller reads the entered values after ShowDialog returns
 * true.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace KeyManagerCtrlCS {
    /// <summary>
    /// prompt.xaml の相互作用ロジック
    /// </summary>
    public partial class Prompt : Window {
        public Prompt(string strIn) {
            InitializeComponent();

            // 渡されたJSONデータパース
            dynamic jIn = JObject.Parse(strIn);

            string strContent = Properties.Resources.messageRequestUserCertificate;
            string strStore = jIn.store;
            // Any other store value, or a missing one, leaves the user-certificate message in
            // place.
            if (strStore == "computer") {
                strContent = Properties.Resources.messageRequestComputerCertificate;
            }

            staticGuide.Content   = strContent;
            staticUserID.Content  = Properties.Resources.labelUserID;
            staticPassword.Content= Properties.Resources.labelPassword;
            buttonOK.Content      = Properties.Resources.labelOK;
            buttonCancel.Content  = Properties.Resources.labelCancel;

            // UserID
            string strValue = jIn.user_id;
            // Prefills the ID so the user can accept it or type over it.
            txtUserID.Text = strValue;
        }

        // OKボタン
        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Selecting the prefilled ID first means typing replaces it rather than appending to
            // it.
            txtUserID.SelectAll();
            txtUserID.Focus();
        }

        // パスワード
        public string Password {
            // Exposes the PasswordBox contents, read by doPrompt after the dialog is accepted.
            get {
                return txtPassword.Password;
            }
        }
    }
}
