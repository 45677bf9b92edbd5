namespace CYREVODeviceService
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CYREVOServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.CYREVOServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // CYREVOServiceProcessInstaller
            //
            this.CYREVOServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.CYREVOServiceProcessInstaller.Password = null;
            this.CYREVOServiceProcessInstaller.Username = null;
            // 
            // CYREVOServiceInstaller
            // 
            this.CYREVOServiceInstaller.Description = "Manage media files from external devices";
            this.CYREVOServiceInstaller.DisplayName = "BRILERO TV Anytime Transfer Service";
            this.CYREVOServiceInstaller.ServiceName = "BRILERO TV Anytime Transfer Service";
            this.CYREVOServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.CYREVOServiceProcessInstaller,
            this.CYREVOServiceInstaller});

        }
        #endregion
        private System.ServiceProcess.ServiceProcessInstaller CYREVOServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller CYREVOServiceInstaller;
    }
}
