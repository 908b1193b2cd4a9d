-- The BES files that the payroll system stores; SelraBex lists, sends and deletes them.
CREATE TABLE BesData (
    Id            INTEGER PRIMARY KEY,
    Vkn           TEXT    NOT NULL,
    Firm          TEXT    NOT NULL,
    FileName      TEXT    NOT NULL,
    Year          INTEGER NOT NULL,
    Month         INTEGER NOT NULL,
    DataType      INTEGER NOT NULL, -- DataType: 1 Enrollment, 2 Collection
    ContType      INTEGER NOT NULL, -- ContType: 1 Employee, 2 Employer
    FileStatus    INTEGER NOT NULL, -- FileStatus: 1 Waiting, 2 Sent, 3 Completed
    OperationDate TEXT,
    RequestId     TEXT,
    JsonData      BLOB    NOT NULL  -- BulkCustomerInfoRequest
);
