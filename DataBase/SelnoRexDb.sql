CREATE TABLE WorkGroup (
    WorkGroupId TEXT PRIMARY KEY,
    WorkGroupName TEXT,
    PWorkGroupId TEXT,
    SortNum INTEGER
);
CREATE TABLE UserList (
    UserId TEXT PRIMARY KEY,
    UserNo TEXT,
    UserPass TEXT,
    UserTName TEXT,
    WorkGroupId TEXT,
    RoleId TEXT,
    UserOnline TEXT DEFAULT 'N',
    IsWebLogin BOOLEAN DEFAULT 0,
    UserState BOOLEAN DEFAULT 1,
    UserLoginLastTime DATETIME
);
