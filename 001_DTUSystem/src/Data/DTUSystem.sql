-- The program's database: read items, DTUs, meters and readings. Database.Access.cs reads
-- "select *" by column position, so the column order below is part of its contract.

CREATE TABLE dtu_read_item (
    id INTEGER PRIMARY KEY,
    enname TEXT NOT NULL DEFAULT '',
    di1 TEXT NOT NULL DEFAULT '',
    di0 TEXT NOT NULL DEFAULT '',
    d3 TEXT NOT NULL DEFAULT '',
    d2 TEXT NOT NULL DEFAULT '',
    d1 TEXT NOT NULL DEFAULT '',
    d0 TEXT NOT NULL DEFAULT '',
    DI698 TEXT NOT NULL DEFAULT '',
    format TEXT NOT NULL DEFAULT '',
    format2007 TEXT NOT NULL DEFAULT '',
    symbol INTEGER NOT NULL DEFAULT 0,
    sjjd INTEGER NOT NULL DEFAULT 0,
    remark TEXT,
    units TEXT NOT NULL DEFAULT '',
    fl SMALLINT NOT NULL DEFAULT 0,
    cnname TEXT NOT NULL DEFAULT ''
);

CREATE TABLE dtu_info (
    dtu_id TEXT PRIMARY KEY,
    dtu_name TEXT,
    group_id INTEGER NOT NULL DEFAULT 0,
    region TEXT,
    server_info TEXT NOT NULL DEFAULT '',
    comment TEXT,
    attempts INTEGER NOT NULL DEFAULT 3,
    wait_timeout INTEGER NOT NULL DEFAULT 8000,
    retry_wait INTEGER NOT NULL DEFAULT 5000,
    loops INTEGER NOT NULL DEFAULT 2,
    item_delay INTEGER NOT NULL DEFAULT 200,
    retry_noonline INTEGER NOT NULL DEFAULT 1,
    work_state INTEGER NOT NULL DEFAULT 1,
    work_interval INTEGER NOT NULL DEFAULT 0,
    user_id INTEGER DEFAULT 0
);

CREATE TABLE dtu_meter (
    meter_id TEXT PRIMARY KEY,
    user_id SMALLINT,
    dtu_id TEXT,
    ptype SMALLINT NOT NULL DEFAULT 0,
    last_value TEXT,
    last_read_datetime TEXT,
    schem_id SMALLINT NOT NULL DEFAULT 0,
    product_key TEXT,
    device_name TEXT,
    device_secret TEXT
);

CREATE TABLE dtu_meter_data (
    meter_id TEXT NOT NULL,
    read_datetime TEXT NOT NULL,
    data_name TEXT NOT NULL,
    data_value TEXT,
    PRIMARY KEY (meter_id, read_datetime, data_name)
);

-- Two groups (sjjd 0, no identifiers) and their items: DL/T 645-1997 di1 di0, DL/T 645-2007
-- d3 d2 d1 d0, DL/T 698.45 object id, and the BCD layouts of both 645 editions.
INSERT INTO dtu_read_item (id, enname, sjjd, cnname) VALUES (1, 'Energy', 0, '电能量');
INSERT INTO dtu_read_item (id, enname, sjjd, cnname) VALUES (2, 'Instantaneous', 0, '瞬时量');
INSERT INTO dtu_read_item VALUES (101, 'EP+', '90', '10', '00', '01', '00', '00', '0010', 'XXXXXX.XX', 'XXXXXX.XX', 0, 1, NULL, 'kWh', 0, '正向有功总电能');
INSERT INTO dtu_read_item VALUES (102, 'EP-', '90', '20', '00', '02', '00', '00', '0020', 'XXXXXX.XX', 'XXXXXX.XX', 0, 1, NULL, 'kWh', 0, '反向有功总电能');
INSERT INTO dtu_read_item VALUES (201, 'Ua', 'B6', '11', '02', '01', '01', '00', '2000', 'XXX', 'XXX.X', 0, 2, NULL, 'V', 0, 'A相电压');
INSERT INTO dtu_read_item VALUES (202, 'Ia', 'B6', '21', '02', '02', '01', '00', '2001', 'XX.XX', 'XXX.XXX', 1, 2, NULL, 'A', 0, 'A相电流');
