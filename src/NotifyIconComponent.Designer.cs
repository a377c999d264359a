using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using APIMid.Utils;

namespace APIMid
{
    public class NotifyIconComponent : System.ComponentModel.Component
    {

        public System.EventHandler OnOpenMainView;
        public System.EventHandler OnCloseApp;

        MessageDlg VmsgDlg;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon tasknotifyIcon;
        private System.Windows.Forms.ContextMenuStrip taskcontextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem CloseApp;
        private System.Windows.Forms.ToolStripMenuItem AboutAPIMid;
        private System.Windows.Forms.ToolStripMenuItem SetThemeColor;
        private System.Windows.Forms.ToolStripMenuItem MenuAutoRun;

        public NotifyIconComponent()
        {
            this.InitializeComponent();
            this.tasknotifyIcon.Visible = true;
            this.CloseApp.Click += CloseAppClick;
            this.AboutAPIMid.Click += AboutAPIMidClick;
            this.SetThemeColor.Text = System.Windows.Application.Current.FindResource("strSetThemeColor").ToString();
            this.CloseApp.Text = System.Windows.Application.Current.FindResource("strExit").ToString();
            this.AboutAPIMid.Text = System.Windows.Application.Current.FindResource("strAbout").ToString();
            if (App.Config.AutoRun.Equals("yes"))
            {
                this.MenuAutoRun.Text = System.Windows.Application.Current.FindResource("strCloseAutoRun").ToString(); 
            }
            else
            {
                this.MenuAutoRun.Text = System.Windows.Application.Current.FindResource("strAutoRun").ToString(); 
            }
            this.MenuAutoRun.Click +=AutoRun_Click;

            ToolStripMenuItem Aqua = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strAqua").ToString());
            Aqua.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(Aqua);
           
            ToolStripMenuItem Blue = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strBlue").ToString());
            Blue.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(Blue);

            ToolStripMenuItem Brown = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strBrown").ToString());
            Brown.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(Brown);

            ToolStripMenuItem DarkBlue = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strDarkBlue").ToString());
            DarkBlue.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(DarkBlue);

            ToolStripMenuItem RoyalBlue = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strRoyalBlue").ToString());
            RoyalBlue.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(RoyalBlue);

            ToolStripMenuItem DarkRed = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strDarkRed").ToString());
            DarkRed.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(DarkRed);

            ToolStripMenuItem Green = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strGreen").ToString());
            Green.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(Green);

            ToolStripMenuItem GreenYellow = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strGreenYellow").ToString());
            GreenYellow.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(GreenYellow);

            ToolStripMenuItem Red = new ToolStripMenuItem(System.Windows.Application.Current.FindResource("strRed").ToString());
            Red.Click += this.SetThemeColorItemsClicked;
            this.SetThemeColor.DropDownItems.Add(Red);

        }
        /// <summary>
        /// 自动运行设置
        /// </summary>
        private void AutoRun_Click(object sender,EventArgs e)
        {
            try
            {
                if (App.Config.AutoRun.Equals("yes"))
                {
                    AutoRun.RunWhenStart(false, "APIMid", System.Windows.Forms.Application.ExecutablePath);
                    App.Config.AutoRun = "";
                    this.MenuAutoRun.Text = System.Windows.Application.Current.FindResource("strAutoRun").ToString(); 
                }
                else
                {
                    AutoRun.RunWhenStart(true, "APIMid", System.Windows.Forms.Application.ExecutablePath);
                    App.Config.AutoRun = "yes";
                    this.MenuAutoRun.Text = System.Windows.Application.Current.FindResource("strCloseAutoRun").ToString(); 
                }

            }
            catch (Exception ex)
            {
                App.log.Error(ex);
            }
           
            
        }

        private void OpenMainViewClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            { return; }
            if (OnOpenMainView != null)
                OnOpenMainView(this, EventArgs.Empty);
        }

        public void ShowTip(string msg, string tipTitle = "Tip")
        {
            this.tasknotifyIcon.ShowBalloonTip(3000, tipTitle, msg, ToolTipIcon.Info);
        }

        private void AboutAPIMidClick(object sender, EventArgs e)
        {

            if (VmsgDlg == null)
            {
                VmsgDlg = new MessageDlg(System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxButton.OK);
                VmsgDlg.Title = System.Windows.Application.Current.FindResource("strAbout").ToString();
            }
            else
            {
                VmsgDlg.Activate();
                return;
            }

            VmsgDlg.Message = string.Format(System.Windows.Application.Current.FindResource("strVersion0").ToString() + " {0}", "1.0.3");
            VmsgDlg.ShowDialog();
            VmsgDlg = null;
        }

        private void CloseAppClick(object sender, EventArgs e)
        {
            OnCloseApp(this,EventArgs.Empty);
        }

        private void SetThemeColorItemsClicked(object sender, EventArgs e)
        {
            App.log.Debug(sender.ToString());
            System.Windows.Media.SolidColorBrush backColor;
            if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strAqua").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 255));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strBlack").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strBlue").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strBrown").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 42, 42));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strDarkBlue").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 139));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strRoyalBlue").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(65, 105, 225));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strDarkRed").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(139, 0, 0));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strGreen").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 128, 0));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strGreenYellow").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(173, 255, 47));
            }
            else if (sender.ToString().Equals(System.Windows.Application.Current.FindResource("strRed").ToString()))
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            }
            else
            {
                backColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
            }
            System.Windows.Application.Current.Resources.Remove("ThemeColor");
            System.Windows.Application.Current.Resources.Add("ThemeColor", backColor);
        }


        public NotifyIconComponent(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            this.InitializeComponent();
        }

        public void ChangeIcon()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconComponent));
            this.tasknotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("Icon1")));
            this.tasknotifyIcon.Visible = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconComponent));
            this.tasknotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.taskcontextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SetThemeColor = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutAPIMid = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuAutoRun = new System.Windows.Forms.ToolStripMenuItem();
            this.CloseApp = new System.Windows.Forms.ToolStripMenuItem();
            this.taskcontextMenuStrip.SuspendLayout();
            // 
            // tasknotifyIcon
            // 
            this.tasknotifyIcon.ContextMenuStrip = this.taskcontextMenuStrip;
            this.tasknotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("tasknotifyIcon.Icon")));
            this.tasknotifyIcon.Text = "APIMid\r\n";
            this.tasknotifyIcon.Visible = true;
            this.tasknotifyIcon.MouseClick += new MouseEventHandler(OpenMainViewClick);
            // 
            // taskcontextMenuStrip
            // 
            this.taskcontextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SetThemeColor,
            this.AboutAPIMid,
            this.MenuAutoRun,
            this.CloseApp});
            this.taskcontextMenuStrip.Name = "taskcontextMenuStrip";
            this.taskcontextMenuStrip.Size = new System.Drawing.Size(166, 92);
            // 
            // SetThemeColor
            // 
            this.SetThemeColor.Name = "SetThemeColor";
            this.SetThemeColor.Size = new System.Drawing.Size(165, 22);
            this.SetThemeColor.Text = "SetThemeColor";
            // 
            // AboutAPIMid
            // 
            this.AboutAPIMid.Name = "AboutAPIMid";
            this.AboutAPIMid.Size = new System.Drawing.Size(165, 22);
            // 
            // MenuAutoRun
            // 
            this.MenuAutoRun.Name = "MenuAutoRun";
            this.MenuAutoRun.Size = new System.Drawing.Size(165, 22);
            this.MenuAutoRun.Text = "AutoRun";
            // 
            // CloseApp
            // 
            this.CloseApp.Name = "CloseApp";
            this.CloseApp.Size = new System.Drawing.Size(165, 22);
            // 
            // NotifyIconComponent
            // 
            this.taskcontextMenuStrip.ResumeLayout(false);

        }
    }
}
