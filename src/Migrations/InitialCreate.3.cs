namespace SelraNor.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialCreate : DbMigration
    {
        /// <summary>
        /// Only two relations are enforced by the database: ConfigServerVlans to ConfigServers, and
        /// DurationPackagePrices to DurationPackages. Every other ...Id or ...Code column is a
        /// plain value the database never checks against another table, so deleting a referenced
        /// row leaves such values pointing at nothing. Column names must stay identical to the
        /// mapped entity properties, spelling included, or the mapping breaks.
        /// </summary>
        public override void Up()
        {
            // IsActive is nullable, so a row holds true, false or null, and a filter on false does
            // not match null rows. No column is unique, so the same account number can be stored
            // twice.
            CreateTable(
                "dbo.ConfigBankAccounts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Label = c.String(nullable: false),
                        AccountNumber = c.String(nullable: false),
                        AccountName = c.String(nullable: false),
                        BankCode = c.String(),
                        QrCode = c.String(),
                        QrType = c.String(),
                        IsActive = c.Boolean(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Deleting a row here also deletes every ConfigServerVlans row that points at it.
            // DateFrom and DateTo are required, so inserts must supply both. precision 0 requests
            // no fractional seconds.
            CreateTable(
                "dbo.ConfigServers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ServerCode = c.String(nullable: false),
                        ServerName = c.String(nullable: false),
                        PortNo = c.Int(nullable: false),
                        DateFrom = c.DateTime(nullable: false, precision: 0),
                        DateTo = c.DateTime(nullable: false, precision: 0),
                        IsActive = c.Boolean(nullable: false),
                        HubName = c.String(),
                        AdminBPS = c.Int(),
                        Version = c.Int(),
                        ComContract = c.String(),
                        CommunityDescription = c.String(),
                        IpServer = c.String(),
                        MachineID = c.String(),
                        SoftDescription = c.String(),
                        VLanNeeded = c.Int(),
                        VlanNumsReceived = c.Int(),
                        VLanReceivedActual = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            // ConfigServerId is required and cascades, so a VLAN row cannot exist without its
            // server and disappears with it. The index on ConfigServerId supports that cascade and
            // lookups by server. StaffId is nullable with no foreign key: it can be empty or hold
            // an id that matches nothing.
            CreateTable(
                "dbo.ConfigServerVlans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VlanNumber = c.Int(nullable: false),
                        IP = c.String(),
                        StaffId = c.Int(),
                        IsActived = c.Boolean(nullable: false),
                        ConfigServerId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ConfigServers", t => t.ConfigServerId, cascadeDelete: true)
                .Index(t => t.ConfigServerId);
            
            // All three passwords and all seven date columns are required, so a staff row cannot
            // be created without each of them. Each password has its own expiry and lock flag.
            // PasswordExpireDate, unlike those expiries, is a nullable int. StaffCode has no
            // unique constraint.
            CreateTable(
                "dbo.ConfigStaffs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StaffCode = c.String(nullable: false),
                        StaffName = c.String(nullable: false),
                        Position = c.String(),
                        OpenPassword = c.String(nullable: false),
                        ScanPassword = c.String(nullable: false),
                        AdminPassword = c.String(nullable: false),
                        DateFrom = c.DateTime(nullable: false, precision: 0),
                        DateTo = c.DateTime(nullable: false, precision: 0),
                        ValidFrom = c.DateTime(nullable: false, precision: 0),
                        ValidTo = c.DateTime(nullable: false, precision: 0),
                        OpenPasswordExpire = c.DateTime(nullable: false, precision: 0),
                        ScanPasswordExpire = c.DateTime(nullable: false, precision: 0),
                        AdminPasswordExpire = c.DateTime(nullable: false, precision: 0),
                        OpenLock = c.Boolean(nullable: false),
                        ScanLock = c.Boolean(nullable: false),
                        AdminLock = c.Boolean(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                        IsLogin = c.Boolean(nullable: false),
                        PasswordExpireDate = c.Int(),
                        Note = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Unlike ConfigServerVlans, this table has no server link or cascade. VlanNumber is
            // not unique.
            CreateTable(
                "dbo.ConfigVlans",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VlanNumber = c.Int(nullable: false),
                        StaffId = c.Int(),
                        IsActive = c.Boolean(nullable: false),
                        Note = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // This table and dbo.Customer below are distinct tables with separate ids. TotalSpend
            // is nullable while AccumulatedBalance is required. Both keep two decimal places, up
            // to 9999999999999999.99. GroupCustomerId is required but not checked against
            // GroupCustomers.
            CreateTable(
                "dbo.Customers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Phone = c.String(),
                        Name = c.String(),
                        Address = c.String(),
                        Birthday = c.DateTime(precision: 0),
                        Email = c.String(),
                        TotalSpend = c.Decimal(precision: 18, scale: 2),
                        Note = c.String(),
                        AccumulatedPoints = c.Int(nullable: false),
                        AccumulatedBalance = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        UpdatedDate = c.DateTime(nullable: false, precision: 0),
                        IsActive = c.Boolean(),
                        CardId = c.Int(),
                        GroupCustomerId = c.Int(nullable: false),
                        BillClosedDate = c.DateTime(precision: 0),
                    })
                .PrimaryKey(t => t.Id);
            
            // BillClosedDate is required here but nullable in dbo.Customers, so every insert into
            // this table must supply it.
            CreateTable(
                "dbo.Customer",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerCode = c.String(nullable: false),
                        CustomerName = c.String(nullable: false),
                        CardNum = c.Int(),
                        IsActive = c.Boolean(nullable: false),
                        BalanceTyeupDate = c.DateTime(nullable: false, precision: 0),
                        BalanceNormalDate = c.DateTime(nullable: false, precision: 0),
                        IsAdult = c.Boolean(nullable: false),
                        VlanNumber = c.Int(),
                        IsOnline = c.Boolean(nullable: false),
                        BillClosedDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.Id);
            
            // CustomerId is neither unique nor a foreign key, so several discount rows per
            // customer are allowed. CustomerName is stored in the row, and the database does not
            // keep it in step with the customer tables.
            CreateTable(
                "dbo.CustomerCashDiscounts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        CustomerName = c.String(),
                        CashDiscount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UpdatedBy = c.String(),
                        UpdatedAt = c.DateTime(nullable: false, precision: 0),
                        Notes = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // All three amounts share decimal(18,2), so Change can hold the exact difference:
            // 150.00 to 120.50 gives -29.50. Nothing in the schema forces Change to equal that
            // difference.
            CreateTable(
                "dbo.CustomerCashDiscountLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        CustomerName = c.String(),
                        OldCashDiscount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        NewCashDiscount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Change = c.Decimal(nullable: false, precision: 18, scale: 2),
                        UpdatedBy = c.String(),
                        UpdatedAt = c.DateTime(nullable: false, precision: 0),
                        Notes = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Ratio keeps two decimal places, so a ratio such as 0.125 loses its third digit.
            CreateTable(
                "dbo.DiscountRatios",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerType = c.Int(nullable: false),
                        Ratio = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Note = c.String(),
                        IsActived = c.Boolean(nullable: false),
                        DateFrom = c.DateTime(nullable: false, precision: 0),
                        DateTo = c.DateTime(nullable: false, precision: 0),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        UpdatedDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.Id);
            
            // Rows are deleted automatically when their DurationPackages row is deleted. StartTime
            // and EndTime keep seven fractional-second digits, unlike the precision 0 dates
            // elsewhere. Nothing checks that StartTime precedes EndTime, or that slots for one
            // DayOfWeek do not overlap.
            CreateTable(
                "dbo.DurationPackagePrices",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DurationPackageId = c.Int(nullable: false),
                        DayOfWeek = c.Int(nullable: false),
                        StartTime = c.Time(nullable: false, precision: 7),
                        EndTime = c.Time(nullable: false, precision: 7),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        UpdatedDate = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.DurationPackages", t => t.DurationPackageId, cascadeDelete: true)
                .Index(t => t.DurationPackageId);
            
            // Deleting a package also deletes all its DurationPackagePrices rows. Price, UnitPrice
            // and Exchange are decimal(18,2), while Percentage is a 64-bit integer, so a
            // fractional percentage such as 12.5 cannot be stored. ServerTableTypeId is nullable
            // and unlinked.
            CreateTable(
                "dbo.DurationPackages",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ServerTableTypeId = c.Int(),
                        FromHour = c.Int(nullable: false),
                        ToHour = c.Int(nullable: false),
                        UnitPackage = c.Int(),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                        RemainingMinutes = c.Int(nullable: false),
                        ItemName = c.String(),
                        FixPrice = c.Boolean(nullable: false),
                        Percentage = c.Long(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                        UnitPrice = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Exchange = c.Decimal(nullable: false, precision: 18, scale: 2),
                        NextItemRequired = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.ExchangeRates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AmountVND = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CanUsePoint = c.Boolean(nullable: false),
                        DimainUsePoint = c.Int(nullable: false),
                        RemainingMinutes = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.GroupCustomers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Code = c.String(),
                        CodeName = c.String(),
                        FromHour = c.Int(nullable: false),
                        ToHour = c.Int(nullable: false),
                        Discount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        UpdatedDate = c.DateTime(nullable: false, precision: 0),
                        IsActived = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Unlike most money columns, Price and TotalCardPrice are ints: whole units only, at
            // most 2,147,483,647. DiscountPercentage and VoucherDiscount are ints too, so a 7.5
            // discount cannot be stored.
            CreateTable(
                "dbo.Memberships",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Code = c.String(nullable: false),
                        MembershipName = c.String(nullable: false),
                        Price = c.Int(nullable: false),
                        PackageDay = c.Int(nullable: false),
                        TotalCardPrice = c.Int(nullable: false),
                        DiscountPercentage = c.Int(nullable: false),
                        IsActived = c.Boolean(nullable: false),
                        DateFrom = c.DateTime(nullable: false, precision: 0),
                        DateTo = c.DateTime(nullable: false, precision: 0),
                        VoucherDiscount = c.Int(nullable: false),
                        VoucherUnitTime = c.Int(nullable: false),
                        VoucherTotalUnit = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.MembershipCustomerDayLest",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        RemainingMinutes = c.Int(nullable: false),
                        PanelStaffCode = c.String(),
                        ScanStaffCode = c.String(),
                        MembershipId = c.Int(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        ServerId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.MembershipCustomerMinuteLefts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        RemainingMinutes = c.Int(nullable: false),
                        ElapsedMinutes = c.Int(nullable: false),
                        Percentage = c.Long(nullable: false),
                        PanelStaffCode = c.String(),
                        ScanStaffCode = c.String(),
                        MembershipId = c.Int(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        ServerId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // No foreign keys and no unique pair constraint, so one customer can hold several rows
            // for the same membership.
            CreateTable(
                "dbo.MembershipCustomers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        MembershipId = c.Int(nullable: false),
                        CustomerId = c.Int(nullable: false),
                        CardCode = c.String(),
                        DateFrom = c.DateTime(nullable: false, precision: 0),
                        DateTo = c.DateTime(nullable: false, precision: 0),
                        RemainingMinutes = c.Int(nullable: false),
                        ElapsedMinutes = c.Int(nullable: false),
                        Percentage = c.Long(nullable: false),
                        IsAlive = c.Boolean(nullable: false),
                        IsActived = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // ReturnDate is nullable, but the two return minute columns are required, so inserts
            // must give them values even while ReturnDate is null.
            CreateTable(
                "dbo.MembershipTransactionDataModels",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                        ActionDate = c.DateTime(nullable: false, precision: 0),
                        StaffCode = c.String(),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        AddedVoucherDate = c.DateTime(precision: 0),
                        RemainMinute = c.Int(nullable: false),
                        ElapMinute = c.Int(nullable: false),
                        ServerId = c.Int(nullable: false),
                        ReturnStaffCode = c.String(),
                        ReturnDate = c.DateTime(precision: 0),
                        ReturnRemainMinute = c.Int(nullable: false),
                        ReturnElapMinute = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.MinimumHours",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ServerTableTypeId = c.Int(),
                        FromHour = c.Int(nullable: false),
                        ToHour = c.Int(nullable: false),
                        PriceGoOut = c.Decimal(nullable: false, precision: 18, scale: 2),
                        IsActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Device ids are strings here, while Orders keeps DeviceId and OldDeviceId as ints.
            CreateTable(
                "dbo.OrderItemHistories",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OriginalOrderId = c.Int(nullable: false),
                        OldDeviceId = c.String(),
                        NewDeviceId = c.String(),
                        OldItemCode = c.String(),
                        NewItemCode = c.String(),
                        OldCategoryCode = c.String(),
                        NewCategoryCode = c.String(),
                        Reason = c.String(),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        OrderHistoryId = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Money columns here are decimal(18,2), unlike the int amounts in SessionGamings and
            // TransactionDataModels. An amount of 12.50 copied into those columns cannot keep its
            // .50. SessionGamingId has no length limit and no foreign key. ZaloAlertTime is
            // required, so every insert needs a time even when ZaloAlert is false.
            CreateTable(
                "dbo.Orders",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        CustomerCode = c.String(),
                        SessionGamingId = c.String(),
                        CardId = c.Int(),
                        CardCode = c.String(),
                        StaffId = c.Int(),
                        StaffCode = c.String(),
                        ServerTableTypeId = c.Int(),
                        DeviceId = c.Int(nullable: false),
                        DeviceCode = c.String(),
                        CategoryId = c.Int(nullable: false),
                        ItemCode = c.String(),
                        ItemType = c.Int(nullable: false),
                        ParentId = c.Int(),
                        OrderCode = c.String(),
                        GroupId = c.Int(nullable: false),
                        Qty = c.Int(nullable: false),
                        Price = c.Decimal(nullable: false, precision: 18, scale: 2),
                        TotalTime = c.Int(nullable: false),
                        RemainingTime = c.Int(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        StartTime = c.DateTime(precision: 0),
                        EndTime = c.DateTime(precision: 0),
                        OrderType = c.Int(nullable: false),
                        OrderStatus = c.Int(),
                        OldDeviceId = c.Int(),
                        HistoryCount = c.Int(nullable: false),
                        AmountDiscount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Amount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AmountPoint = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AmountVoucher = c.Decimal(nullable: false, precision: 18, scale: 2),
                        TableTimeType = c.Int(nullable: false),
                        NoOrder = c.Boolean(nullable: false),
                        IsBilled = c.Boolean(nullable: false),
                        NowTime = c.DateTime(precision: 0),
                        ZaloAlert = c.Boolean(nullable: false),
                        ZaloAlertTime = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.Id);
            
            // The key is a string the application supplies, not an identity, and is capped at 128
            // characters so it can serve as a primary key. Every amount is a 32-bit int, so values
            // are whole units up to 2,147,483,647 each. CheckinTime and CheckoutTime are nullable,
            // so a row can have neither set.
            CreateTable(
                "dbo.SessionGamings",
                c => new
                    {
                        Id = c.String(nullable: false, maxLength: 128),
                        CustomerId = c.Int(nullable: false),
                        CustomerCode = c.String(),
                        FullName = c.String(),
                        CheckinTime = c.DateTime(precision: 0),
                        CheckoutTime = c.DateTime(precision: 0),
                        GamingType = c.Int(nullable: false),
                        ServerTableTypeId = c.Int(nullable: false),
                        DeviceId = c.Int(nullable: false),
                        DevicCode = c.String(),
                        StaffId = c.Int(nullable: false),
                        StaffCode = c.String(),
                        DurationPackageId = c.Int(nullable: false),
                        CardAmount = c.Int(nullable: false),
                        CashAmountIn = c.Int(nullable: false),
                        CardAmountIn = c.Int(nullable: false),
                        CashAmountRe = c.Int(nullable: false),
                        CardAmountRe = c.Int(nullable: false),
                        Qr1AmountIn = c.Int(nullable: false),
                        Qr2AmountIn = c.Int(nullable: false),
                        QrAmountRe = c.Int(nullable: false),
                        QrAmountIn = c.Int(nullable: false),
                        VoucherAmount = c.Int(nullable: false),
                        Bill98 = c.Int(nullable: false),
                        Bill99 = c.Int(nullable: false),
                        Amount = c.Int(nullable: false),
                        AmountDiscount = c.Int(nullable: false),
                        MemberShipDiscount = c.Int(nullable: false),
                        Loss = c.Int(nullable: false),
                        PersonalUseCost = c.Int(nullable: false),
                        SessionDuration = c.Int(nullable: false),
                        AmountPoint = c.Int(nullable: false),
                        FoodCost = c.Int(nullable: false),
                        ExtraFeeCost = c.Int(nullable: false),
                        CancellationFee = c.Int(nullable: false),
                        OvertimeFee = c.Int(nullable: false),
                        BillClosedDate = c.DateTime(precision: 0),
                        BillClosedBy = c.String(),
                        IsBillClone = c.Boolean(nullable: false),
                        IsBilled = c.Boolean(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        UpdatedDate = c.DateTime(precision: 0),
                        NowTime = c.DateTime(precision: 0),
                        IsActived = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // SessionGamingId has no length limit or foreign key. CheckinTime is required here
            // though nullable in SessionGamings.
            CreateTable(
                "dbo.ServerTableOrders",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        SessionGamingId = c.String(),
                        CheckinTime = c.DateTime(nullable: false, precision: 0),
                        CheckoutTime = c.DateTime(precision: 0),
                        GamingType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // ServerTableType is an int with no link to ServerTableTypes.
            CreateTable(
                "dbo.ServerTables",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ServerTableName = c.String(nullable: false),
                        ServerTableType = c.Int(nullable: false),
                        Note = c.String(),
                        QrCode = c.String(),
                        BarCode = c.String(),
                        PassCode = c.String(nullable: false),
                        PanelCode = c.String(nullable: false),
                        IpServer = c.String(),
                        RamStr = c.String(),
                        GPU = c.String(),
                        CPU = c.String(),
                        MainBoard = c.String(),
                        VGA = c.String(),
                        Resolution = c.String(),
                        IdentId = c.Int(nullable: false),
                        PosY = c.Int(nullable: false),
                        PosX = c.Int(nullable: false),
                        PosXType = c.String(),
                        DeviceStatus = c.Int(nullable: false),
                        GroupStatus = c.String(),
                        Status = c.Int(nullable: false),
                        Hide = c.Boolean(nullable: false),
                        Active = c.Boolean(nullable: false),
                        PriorityChange = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.ServerTableTypes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Code = c.String(),
                        CodeName = c.String(),
                        FromHour = c.Int(nullable: false),
                        ToHour = c.Int(nullable: false),
                        IsActived = c.Boolean(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        UpdatedDate = c.DateTime(nullable: false, precision: 0),
                        IsOpen = c.Boolean(nullable: false),
                        CloseReason = c.String(),
                        WarningMessage = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // The key is a Guid set by the caller rather than an identity, so each insert must
            // bring its own TransactionCode, and a repeated value breaks the primary key. All
            // amounts are 32-bit ints. OrderId is a required int while CanceOrderId is a string.
            CreateTable(
                "dbo.TransactionDataModels",
                c => new
                    {
                        TransactionCode = c.Guid(nullable: false),
                        TransactionType = c.Int(nullable: false),
                        TransactionDate = c.DateTime(nullable: false, precision: 0),
                        StaffCode = c.String(),
                        StaffName = c.String(),
                        CusCode = c.String(),
                        CusName = c.String(),
                        CommunityCode = c.String(),
                        Amount = c.Int(nullable: false),
                        AmountDiscount = c.Int(nullable: false),
                        TotalAmount = c.Int(nullable: false),
                        AmountPoint = c.Int(nullable: false),
                        DeviceCode = c.String(),
                        Description = c.String(),
                        PaymenMethor = c.Int(nullable: false),
                        OrderType = c.Int(nullable: false),
                        Status = c.Boolean(nullable: false),
                        OrderId = c.Int(nullable: false),
                        AmountDebitBalance = c.Int(nullable: false),
                        AmountNormalBalance = c.Int(nullable: false),
                        Amount_DB = c.Int(nullable: false),
                        Amount_NB = c.Int(nullable: false),
                        Amount_CSH = c.Int(nullable: false),
                        Amount_CRD = c.Int(nullable: false),
                        Amount_CRD99 = c.Int(nullable: false),
                        Amount_CRD98 = c.Int(nullable: false),
                        AmountIn_QR1 = c.Int(nullable: false),
                        AmountIn_QR2 = c.Int(nullable: false),
                        AmountIn_QR = c.Int(nullable: false),
                        Qr2_Description = c.String(),
                        Amount_Voucher = c.Int(nullable: false),
                        Amount_Re_CSH = c.Int(nullable: false),
                        Amount_Re_CRD = c.Int(nullable: false),
                        Amount_Re_QR = c.Int(nullable: false),
                        Amount_Re_QR2 = c.Int(nullable: false),
                        CustomerId = c.Int(nullable: false),
                        ServerId = c.Int(nullable: false),
                        GroupCustomerId = c.Int(nullable: false),
                        GuestCode = c.String(),
                        GuestName = c.String(),
                        CanceOrderId = c.String(),
                        Alert = c.Boolean(nullable: false),
                        AlertContent = c.String(),
                    })
                .PrimaryKey(t => t.TransactionCode);
            
            // Id is not an identity: every insert must supply it, and reusing one breaks the
            // primary key.
            CreateTable(
                "dbo.TypeActionMess",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        ActionName = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.Vouchers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Amount = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Percent = c.Long(nullable: false),
                        CreatedDate = c.DateTime(nullable: false, precision: 0),
                        UpdatedDate = c.DateTime(nullable: false, precision: 0),
                        IsActived = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
        }
        
        /// <summary>
        /// Reverses Up, destroying all data in these tables.
        /// </summary>
        public override void Down()
        {
            // Foreign keys go first because a table still referenced by a constraint cannot be
            // dropped: with these in place, dropping ConfigServers or DurationPackages would fail.
            // Once both are gone, the DropTable order below no longer matters.
            DropForeignKey("dbo.ConfigServerVlans", "ConfigServerId", "dbo.ConfigServers");
            DropForeignKey("dbo.DurationPackagePrices", "DurationPackageId", "dbo.DurationPackages");
            DropIndex("dbo.DurationPackagePrices", new[] { "DurationPackageId" });
            DropIndex("dbo.ConfigServerVlans", new[] { "ConfigServerId" });
            DropTable("dbo.Vouchers");
            DropTable("dbo.TypeActionMess");
            DropTable("dbo.TransactionDataModels");
            DropTable("dbo.ServerTableTypes");
            DropTable("dbo.ServerTables");
            DropTable("dbo.ServerTableOrders");
            DropTable("dbo.SessionGamings");
            DropTable("dbo.Orders");
            DropTable("dbo.OrderItemHistories");
            DropTable("dbo.MinimumHours");
            DropTable("dbo.MembershipTransactionDataModels");
            DropTable("dbo.MembershipCustomers");
            DropTable("dbo.MembershipCustomerMinuteLefts");
            DropTable("dbo.MembershipCustomerDayLest");
            DropTable("dbo.Memberships");
            DropTable("dbo.GroupCustomers");
            DropTable("dbo.ExchangeRates");
            DropTable("dbo.DurationPackages");
            DropTable("dbo.DurationPackagePrices");
            DropTable("dbo.DiscountRatios");
            DropTable("dbo.CustomerCashDiscountLogs");
            DropTable("dbo.CustomerCashDiscounts");
            DropTable("dbo.Customer");
            DropTable("dbo.Customers");
            DropTable("dbo.ConfigVlans");
            DropTable("dbo.ConfigStaffs");
            DropTable("dbo.ConfigServerVlans");
            DropTable("dbo.ConfigServers");
            DropTable("dbo.ConfigBankAccounts");
        }
    }
}
