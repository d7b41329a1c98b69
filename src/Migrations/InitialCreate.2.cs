namespace SelraNor.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.5.1")]
    public sealed partial class InitialCreate : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Admins",
                c => new
                    {
                        AdminId = c.String(nullable: false, maxLength: 128),
                        BranchId = c.Int(nullable: false),
                        Password = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => new { t.AdminId, t.BranchId });
            
            CreateTable(
                "dbo.Branches",
                c => new
                    {
                        BranchId = c.Int(nullable: false, identity: true),
                        BranchName = c.String(nullable: false, maxLength: 128),
                        CompanyCode = c.Int(nullable: false),
                        Address = c.String(nullable: false, maxLength: 128),
                        Filter_Desk = c.String(nullable: false, maxLength: 128),
                        BranchTel = c.String(nullable: false, maxLength: 128),
                        BranchEmail = c.String(nullable: false, maxLength: 128),
                        BranchHoldTime = c.Int(nullable: false),
                        BranchStatus = c.String(nullable: false, maxLength: 128),
                        Latitude = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Longitude = c.Decimal(nullable: false, precision: 18, scale: 2),
                        GoogleMap_URL = c.String(nullable: false, maxLength: 128),
                        Dash_Guest = c.Int(nullable: false),
                        Dash_Paid = c.Int(nullable: false),
                        Dash_AvgTime = c.Int(nullable: false),
                        CounterValue = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.BranchId);
            
            CreateTable(
                "dbo.EmailClients",
                c => new
                    {
                        EmailClientId = c.Int(nullable: false, identity: true),
                        BranchId = c.Int(nullable: false),
                        Email = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.EmailClientId);
            
            CreateTable(
                "dbo.Machines",
                c => new
                    {
                        MacId = c.Int(nullable: false, identity: true),
                        MacType = c.String(nullable: false, maxLength: 128),
                        MacName = c.String(nullable: false, maxLength: 128),
                        BranchId = c.Int(nullable: false),
                        MacIP = c.String(nullable: false, maxLength: 128),
                        MacRegistered = c.DateTime(nullable: false, precision: 0),
                        MacStart = c.DateTime(nullable: false, precision: 0),
                        MacStop = c.DateTime(),
                    })
                .PrimaryKey(t => t.MacId);
            
            CreateTable(
                "dbo.NotificationQueues",
                c => new
                    {
                        NotificationQueue_Id = c.Int(nullable: false, identity: true),
                        BranchId = c.Int(nullable: false),
                        Ticket = c.String(nullable: false, maxLength: 128),
                        CustValue = c.Int(nullable: false),
                        NotifyMachine_Id = c.Int(nullable: false),
                        NotifyInfo = c.String(nullable: false, maxLength: 128),
                        NotifyType = c.String(nullable: false, maxLength: 128),
                        Notification_Status = c.Int(nullable: false),
                        NotifyChannel = c.String(maxLength: 128),
                        NotifyDate = c.DateTime(nullable: false, precision: 0),
                        SendDate = c.DateTime(),
                    })
                .PrimaryKey(t => t.NotificationQueue_Id);
            
            CreateTable(
                "dbo.QueueTypes",
                c => new
                    {
                        QueueType_Id = c.Int(nullable: false, identity: true),
                        BranchId = c.Int(nullable: false),
                        NumPrefix = c.String(nullable: false, maxLength: 128),
                        FormName = c.String(nullable: false, maxLength: 128),
                        Width_mm = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Height_mm = c.Decimal(nullable: false, precision: 18, scale: 2),
                        QueueType_Status = c.String(nullable: false, maxLength: 128),
                        Queue_Type = c.String(nullable: false, maxLength: 128),
                        QueueMachine_Id = c.Int(nullable: false),
                        CustValue = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.QueueType_Id);
            
            CreateTable(
                "dbo.SecSettings",
                c => new
                    {
                        SettingsId = c.Int(nullable: false, identity: true),
                        AdminVersion = c.Int(nullable: false),
                        KioskVersion = c.Int(nullable: false),
                        DisplayVersion = c.Int(nullable: false),
                        TellerVersion = c.Int(nullable: false),
                        SecMqttState = c.String(nullable: false, maxLength: 128),
                        SecMqttIP = c.String(nullable: false, maxLength: 128),
                        SecMqttPort = c.Int(nullable: false),
                        SecMqttUser = c.String(nullable: false, maxLength: 128),
                        SecMqttPwd = c.String(nullable: false, maxLength: 128),
                        SecLineState = c.String(nullable: false, maxLength: 128),
                        SecLineToken = c.String(nullable: false, maxLength: 128),
                        SecLineAccessToken = c.String(nullable: false, maxLength: 128),
                        SecLineReply = c.String(nullable: false, maxLength: 128),
                        SecSmsState = c.String(nullable: false, maxLength: 128),
                        SecSmsUrl = c.String(nullable: false, maxLength: 128),
                        SecSmsUsername = c.String(nullable: false, maxLength: 128),
                        SecSmsPassword = c.String(nullable: false, maxLength: 128),
                        SecSmsSender = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.SettingsId);
            
            CreateTable(
                "dbo.SecUsers",
                c => new
                    {
                        SecUsers_Id = c.Int(nullable: false, identity: true),
                        SecUserName = c.String(nullable: false, maxLength: 128),
                        SecFirstName = c.String(nullable: false, maxLength: 128),
                        SecLastName = c.String(nullable: false, maxLength: 128),
                        SecPassword = c.String(nullable: false, maxLength: 128),
                        SecPosition = c.String(nullable: false, maxLength: 128),
                        BranchId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.SecUsers_Id);
            
            CreateTable(
                "dbo.Services",
                c => new
                    {
                        ServiceId = c.Int(nullable: false, identity: true),
                        ServiceTypeId = c.Int(nullable: false),
                        SrvName = c.String(nullable: false, maxLength: 128),
                        SrvPrefix = c.String(nullable: false, maxLength: 128),
                        SrvColor = c.String(nullable: false, maxLength: 128),
                        SrvSetupTime = c.Decimal(nullable: false, precision: 18, scale: 2),
                        SrvStatus = c.String(nullable: false, maxLength: 128),
                        SrvTimeStamp = c.DateTime(nullable: false, precision: 0),
                        SrvOfflineStatus = c.String(nullable: false, maxLength: 128),
                        BlankDays = c.Int(nullable: false),
                        Sun = c.String(nullable: false, maxLength: 128),
                        Mon = c.String(nullable: false, maxLength: 128),
                        Tue = c.String(nullable: false, maxLength: 128),
                        Wed = c.String(nullable: false, maxLength: 128),
                        Thu = c.String(nullable: false, maxLength: 128),
                        Fri = c.String(nullable: false, maxLength: 128),
                        Sat = c.String(nullable: false, maxLength: 128),
                        BlankBegin = c.DateTime(nullable: false, precision: 0),
                        BlankEnd = c.DateTime(nullable: false, precision: 0),
                        FormType = c.Int(nullable: false),
                        DisplayType = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.ServiceId);
            
            CreateTable(
                "dbo.ServiceRules",
                c => new
                    {
                        ServiceRuleId = c.Int(nullable: false, identity: true),
                        ServiceId = c.Int(nullable: false),
                        RuleUpperValue = c.Int(nullable: false),
                        RuleLowerValue = c.Int(nullable: false),
                        RuleConnector = c.Int(nullable: false),
                        RuleOption = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.ServiceRuleId);
            
            CreateTable(
                "dbo.ServiceTypes",
                c => new
                    {
                        ServiceTypeId = c.Int(nullable: false, identity: true),
                        SrvTypeName = c.String(nullable: false, maxLength: 128),
                        TypeStatus = c.String(nullable: false, maxLength: 128),
                        Rule_Id = c.Int(nullable: false),
                        InactiveDate = c.DateTime(nullable: false, precision: 0),
                        StatusDate = c.DateTime(nullable: false, precision: 0),
                        AppType = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.ServiceTypeId);
            
            CreateTable(
                "dbo.Tickets",
                c => new
                    {
                        TicketId = c.Int(nullable: false, identity: true),
                        BranchId = c.Int(nullable: false),
                        QueueType_Id = c.Int(nullable: false),
                        Ticket = c.String(nullable: false, maxLength: 128),
                        WaitTime = c.Decimal(nullable: false, precision: 18, scale: 2),
                        ServiceTime = c.Decimal(nullable: false, precision: 18, scale: 2),
                        TotalTime = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CalledDate = c.DateTime(nullable: false, precision: 0),
                        Servi_Id = c.Int(nullable: false),
                        Queue_Machine_Id = c.Int(nullable: false),
                        Machine_Id = c.Int(nullable: false),
                        GetTiket_date = c.DateTime(nullable: false, precision: 0),
                        CalledDateToserve = c.DateTime(nullable: false, precision: 0),
                        DoneDate = c.DateTime(nullable: false, precision: 0),
                        Number = c.Int(nullable: false),
                        CusValue = c.Int(nullable: false),
                        PriorityNum = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.TicketId);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.Tickets");
            DropTable("dbo.ServiceTypes");
            DropTable("dbo.ServiceRules");
            DropTable("dbo.Services");
            DropTable("dbo.SecUsers");
            DropTable("dbo.SecSettings");
            DropTable("dbo.QueueTypes");
            DropTable("dbo.NotificationQueues");
            DropTable("dbo.Machines");
            DropTable("dbo.EmailClients");
            DropTable("dbo.Branches");
            DropTable("dbo.Admins");
        }
    }
}
