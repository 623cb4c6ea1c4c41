-- The store database. Dates are stored as 'yyyy-MM-dd HH:mm:ss'.
CREATE TABLE Product (
    Upc VARCHAR(13) NOT NULL PRIMARY KEY,
    ProductType VARCHAR(1),
    DepartmentId SMALLINT,
    BrandItemDescription VARCHAR(60)
);

CREATE TABLE ProductPrice (
    PriceType VARCHAR(1) NOT NULL,
    StoreNumber SMALLINT NOT NULL,
    Upc VARCHAR(13) NOT NULL,
    PriceMethod VARCHAR(1),
    Price DECIMAL(9,2),
    DealQty SMALLINT,
    DealPrice DECIMAL(9,2),
    MultiPriceGroup TINYINT,
    AuditSource VARCHAR(50),
    PRIMARY KEY (PriceType, StoreNumber, Upc)
);

CREATE TABLE ProductStore (
    Upc VARCHAR(13) NOT NULL,
    StoreNumber SMALLINT NOT NULL,
    Posvalid BIT,
    Wic BIT,
    WicCvv BIT,
    TaxA BIT,
    TaxB BIT,
    TaxC BIT,
    TaxD BIT,
    FoodStamp BIT,
    QhpQualifiedHealthcareItem BIT,
    RxPrescriptionItem BIT,
    CouponUpc VARCHAR(13) NULL,
    QtyOnOrder INT,
    AuditSource VARCHAR(50),
    PRIMARY KEY (Upc, StoreNumber)
);

CREATE TABLE Register4680 (
    Upc VARCHAR(13) NOT NULL,
    StoreNumber SMALLINT NOT NULL,
    Posdescription VARCHAR(18),
    LinkCode BIGINT,
    UserData1 SMALLINT,
    UserData2 INT,
    ItemLinkToDeposit TINYINT,
    CouponFamilyPrevious SMALLINT,
    CouponFamilyCurrent SMALLINT,
    WeightPriceRequired BIT,
    KeepItemMovement BIT,
    PriceRequired BIT,
    TerminalItemRecord BIT,
    ApplyPoints BIT,
    Discountable BIT,
    CouponMultiple BIT,
    User1 BIT,
    User2 BIT,
    User3 BIT,
    User4 BIT,
    ExceptLogItemSale BIT,
    Advertized BIT,
    QtyAllowed BIT,
    QtyRequired BIT,
    AuthSale BIT,
    RestrictSaleHours BIT,
    AllowPrint BIT,
    AuditSource VARCHAR(50),
    PRIMARY KEY (Upc, StoreNumber)
);

CREATE TABLE PosQueueHeader (
    HeaderKey INT NOT NULL PRIMARY KEY,
    Source VARCHAR(50),
    LoginName VARCHAR(50),
    ProcessStartTime DATETIME NULL,
    ProcessStopTime DATETIME NULL
);

CREATE TABLE PosQueueItem (
    HeaderKey INT NOT NULL,
    Upc VARCHAR(13) NOT NULL,
    Batchid INT NULL,
    ProcessStartTime DATETIME NULL,
    ProcessStopTime DATETIME NULL,
    ProcessStatus VARCHAR(255) NULL,
    Successful BIT NULL,
    PRIMARY KEY (HeaderKey, Upc)
);

CREATE TABLE ProductBatchHeader (
    BatchId INT NOT NULL PRIMARY KEY,
    Description VARCHAR(60),
    StartDate DATETIME,
    EndDate DATETIME,
    AutoApply BIT,
    AutoApplyOnSentTime DATETIME NULL,
    AutoApplyOffSentTime DATETIME NULL,
    BatchDiscountable BIT NULL,
    ShowInProcessItemUpdates TINYINT NULL
);

CREATE TABLE ProductBatchDetail (
    BatchId INT NOT NULL,
    Upc VARCHAR(13) NOT NULL,
    PriceMethod VARCHAR(1),
    Price DECIMAL(9,2),
    Multiple SMALLINT,
    DealPrice DECIMAL(9,2) NULL,
    MultiPriceGroup TINYINT,
    PromoCode SMALLINT,
    CouponUpc VARCHAR(13) NULL,
    ScanPrice DECIMAL(9,2) NULL,
    SentTime DATETIME NULL,
    PRIMARY KEY (BatchId, Upc)
);

CREATE TABLE ProductBatchDetailStore (
    BatchId INT NOT NULL,
    StoreId INT NOT NULL,
    Upc VARCHAR(13) NOT NULL,
    EnableDiscountableAtBatchEnd BIT,
    PRIMARY KEY (BatchId, StoreId, Upc)
);

CREATE TABLE Audit (
    AuditId INTEGER PRIMARY KEY,
    AuditTime DATETIME,
    AuditType VARCHAR(20),
    AuditAction VARCHAR(20),
    Key1 VARCHAR(50),
    ColName VARCHAR(50),
    OldVal VARCHAR(255),
    NewVal VARCHAR(255),
    RowDescr VARCHAR(255),
    AppUser VARCHAR(50),
    HostName VARCHAR(50),
    StoreId INT
);
