-- Tables and columns that ValsaLio reads and writes (SQL Server, T-SQL). Run with sqlcmd -i.
CREATE TABLE [dbo].[Version] (
    Program NVARCHAR(50) NOT NULL,
    ComputerName NVARCHAR(50) NOT NULL,
    Version NVARCHAR(50) NULL,
    LastStartup DATETIME NULL
)
GO
CREATE TABLE [dbo].[Company] (
    Name NVARCHAR(100) NULL,
    SMTPServer NVARCHAR(100) NULL,
    SMTPUserID NVARCHAR(100) NULL,
    EmailPassword NVARCHAR(100) NULL,
    SMTPFromAddress NVARCHAR(100) NULL,
    SMTPPort INT NULL,
    SSL BIT NULL,
    DesignComp NVARCHAR(50) NULL,
    AutoReportsOff BIT NULL
)
GO
CREATE TABLE [dbo].[Report] (
    Name NVARCHAR(100) NOT NULL,
    MyGroup NVARCHAR(50) NOT NULL,
    Description NVARCHAR(200) NULL,
    Daily BIT NULL,
    Weekly BIT NULL,
    Monthly BIT NULL,
    DayOfWeek INT NULL,
    DayOfMonth INT NULL,
    PrintTime DATETIME NULL,
    ToPrint BIT NULL,
    ToEmail BIT NULL,
    ToFile BIT NULL,
    AutoGenerateName BIT NULL,
    EmailAddress NVARCHAR(500) NULL,
    FileName NVARCHAR(260) NULL,
    FileType NVARCHAR(50) NULL,
    DateField NVARCHAR(100) NULL,
    Field1 NVARCHAR(100) NULL,
    Field2 NVARCHAR(100) NULL,
    ADateRange INT NULL,
    AStartDate DATETIME NULL,
    AEndDate DATETIME NULL,
    AStartRange1 NVARCHAR(100) NULL,
    AEndRange1 NVARCHAR(100) NULL,
    AStartRange2 NVARCHAR(100) NULL,
    AEndRange2 NVARCHAR(100) NULL
)
GO
CREATE TABLE [dbo].[Custom] (
    Name NVARCHAR(100) NOT NULL,
    MyGroup NVARCHAR(50) NOT NULL,
    Description NVARCHAR(200) NULL,
    Daily BIT NULL,
    Weekly BIT NULL,
    Monthly BIT NULL,
    DayOfWeek INT NULL,
    DayOfMonth INT NULL,
    PrintTime DATETIME NULL,
    ToPrint BIT NULL,
    ToEmail BIT NULL,
    ToFile BIT NULL,
    AutoGenerateName BIT NULL,
    EmailAddress NVARCHAR(500) NULL,
    FileName NVARCHAR(260) NULL,
    FileType NVARCHAR(50) NULL,
    DateField NVARCHAR(100) NULL,
    Field1 NVARCHAR(100) NULL,
    Field2 NVARCHAR(100) NULL,
    ADateRange INT NULL,
    AStartDate DATETIME NULL,
    AEndDate DATETIME NULL,
    AStartRange1 NVARCHAR(100) NULL,
    AEndRange1 NVARCHAR(100) NULL,
    AStartRange2 NVARCHAR(100) NULL,
    AEndRange2 NVARCHAR(100) NULL
)
GO
CREATE TABLE [dbo].[Vend] (
    MyNo NVARCHAR(50) NOT NULL,
    EMail NVARCHAR(500) NULL
)
GO
CREATE TABLE [dbo].[MyUser] (
    MyUser NVARCHAR(50) NOT NULL,
    EMail NVARCHAR(500) NULL
)
GO
