-- Tables used only by the shared classes (Components/common, SY, AC, GM, IN, OT and GT/Vagttoolout), MariaDB 10.11.
-- Loaded after schema.sql. All values reach these tables as parameters.
-- asycomppara2 columns read by the shared classes: ifsizerun, ifautostore (flags), stqtydotlen, inqtydotlen (int).
-- Flow-history tables (<header table>ist, e.g. agtgetmathist) are written by VasyDoFlow: (<key field>, dotype, editmode).
use gt;

-- document numbers (VasySeqNo): prefix + yyyyMMdd + 4-digit serial per key and day
create table if not exists asyseqdef (seqkey varchar(20) primary key, prefix varchar(8) not null default '');
create table if not exists asyseqno (seqkey varchar(20), seqdate char(8), lastno int not null default 0, primary key (seqkey, seqdate));
insert ignore into asyseqdef (seqkey, prefix) values ('getmatno','GM'), ('getbackno','GB'), ('getbackchkno','GC'),
  ('agttoolin','TI'), ('agttoolout','TO'), ('inbackno','IB');

-- approval steps per function (DataTools.IsNoByFlow, VasyAlert.GetNextFlow): a step applies to a document when cond
-- (an SQL condition on the document's header table) is blank or true. No rows: documents sign at once.
create table if not exists asyflow (funcno varchar(40), sortno int, dotype varchar(40) not null, cond varchar(500) not null default '',
  primary key (funcno, sortno));

-- users' rights: view condition of the query windows (VasyUserrgt) and the entries a user holds per right kind (VaacVolUserList)
create table if not exists asyuserrgt (userno varchar(20) primary key, viewexpr varchar(500) not null default '');
create table if not exists aacvoluser (userno varchar(20), rgttype varchar(20), volno varchar(20), volname varchar(50),
  sortno int not null default 0, primary key (userno, rgttype, volno));
insert ignore into aacvoluser (userno, rgttype, volno, volname, sortno) values ('admin','USERRGT','admin','Administrator',1);

-- companies a transfer set can send to (VerpGMIpxInfo.GetCompList)
create table if not exists agmipxinfo (compid varchar(20) primary key, compname varchar(100));
insert ignore into agmipxinfo (compid, compname) values ('C1','Company 1');

-- IN return documents (VAinbackXML)
create table if not exists ainbackh (inbackno varchar(20) primary key, backtype varchar(10), refno varchar(20), dodt datetime,
  vendno varchar(20), doby varchar(20), remark varchar(255), createby varchar(20), lasteditby varchar(20),
  createdt datetime default current_timestamp, lasteditdt datetime default current_timestamp, dook tinyint(1) not null default 0);
create table if not exists ainbacki (seqno uuid primary key default uuid(), inbackno varchar(20), sortno int, partno varchar(40),
  qty decimal(18,6) default 0, unit varchar(10), unitrate decimal(18,6) default 1, vendno varchar(20), orefno varchar(20),
  oseqno varchar(38), key (inbackno));

-- OT send-for-repair documents and their batch picks (VAotbackXML); aotbackibat has the layout of agtgetbackibat
create table if not exists aotbackh (otbackno varchar(20) primary key, dodt datetime, vendno varchar(20), remark varchar(255),
  createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp, dook tinyint(1) not null default 0);
create table if not exists aotbacki (seqno uuid primary key default uuid(), otbackno varchar(20), sortno int, partno varchar(40),
  qty decimal(18,6) default 0, unit varchar(10), unitrate decimal(18,6) default 1, vendno varchar(20), key (otbackno));
create table if not exists aotbackibat (seqno varchar(38), stseqno varchar(38), vendno varchar(20), sendqty decimal(18,6) default 0,
  createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp, primary key (seqno, stseqno, vendno));

-- tool issue (Vagttoolout), laid out like agttoolinh/agttoolini/agttoolinhist
create table if not exists agttoolouth (tooloutno varchar(20) primary key, refno varchar(40), dodt datetime, doby varchar(20),
  vendno varchar(20) not null default '', partno varchar(40), pdqty decimal(18,6) default 0, remark varchar(255),
  note1 varchar(255), createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp,
  dook tinyint(1) not null default 0);
create table if not exists agttoolouti (seqno uuid primary key default uuid(), tooloutno varchar(20), partno varchar(40), sortno int,
  osortno int, qty decimal(18,6) default 0, unit varchar(10), unitrate decimal(18,6) default 1, orefno varchar(20),
  oseqno varchar(38), batno varchar(40), vendno varchar(20), matseqno varchar(38), matsortno int, remark varchar(255),
  createby varchar(20), lasteditby varchar(20), partdesc varchar(200), sizes varchar(100), ppartno varchar(40) default '',
  routetype varchar(10) default '', pdpartno varchar(40), dyrate decimal(18,6) default 1, sizeof varchar(40),
  dealno int default 0, badno varchar(20), key (tooloutno));
create table if not exists agttoolouthist (tooloutno varchar(20), dotype varchar(40), editmode varchar(2), key (tooloutno));
