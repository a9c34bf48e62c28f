-- Schema of the GT module's database for MariaDB 10.11 (reached by the code through the SQL Server stand-in).
-- Only the tables, columns, views and procedures that the code uses; types follow how the code treats them.
-- Tables read only by the shared classes are in shared.sql, loaded after this file.
-- Type choices:
--   uniqueidentifier      -> UUID (DEFAULT UUID() where the key is generated)
--   GUID kept as text     -> varchar(38) (the *ibat seqno/stseqno, matseqno, oseqno, pdseqno ...)
--   bit flags             -> TINYINT(1) (MySqlConnector reads TINYINT(1) as Boolean)
--   quantities and rates  -> decimal(18,6); line numbers, codes and decimal places -> int
--   text                  -> varchar, collation utf8mb4_general_ci (case-insensitive, trailing blanks ignored)
create database if not exists gt character set utf8mb4 collate utf8mb4_general_ci;
use gt;

-- ---------------------------------------------------------------- master data
create table asyuser (userno varchar(20) primary key, lname varchar(50));
create table aacvend (vendno varchar(20) primary key, vendname varchar(100), storetype varchar(10) default '');
create table aststoretype (storetpno varchar(10) primary key, pstoretpno varchar(10) default '');
create table abaunit (unitno varchar(10) primary key, unitdesc varchar(50));
create table ababadreason (badno varchar(20) primary key, badreason varchar(100));
create table abaproddocu (
  partno varchar(40) primary key, partdesc varchar(200), sizes varchar(100), unit varchar(10), gooddays int default 0,
  stbat tinyint(1) not null default 0, shortdesc varchar(100), daino varchar(40), mattype varchar(10) default '',
  planmater tinyint(1) not null default 0, vendno varchar(20), shiptono varchar(20) default '',
  linunit varchar(10), linunitrate decimal(18,6) default 1, lincurcode varchar(10), lincurrate decimal(18,6) default 1,
  linprice decimal(18,6) default 0);
create table abaprodunit (partno varchar(40), unit varchar(10), unitrate decimal(18,6), primary key (partno, unit));
create table abaproddy (partno varchar(40), dypartno varchar(40), baseqty decimal(18,6) default 0,
  qty decimal(18,6) default 0, primary key (partno, dypartno));
create table ababomi (
  partno varchar(40), cpartno varchar(40), sortno int, `usage` varchar(2) default '', qty decimal(18,6) default 0,
  routetype varchar(10) default '', batproddays int default 0, leaddays int default 0, proddays int default 0,
  price decimal(18,6) default 0, dayqty decimal(18,6) default 0, remark varchar(255), primary key (partno, sortno));
create table abaprodtool (partno varchar(40), cpartno varchar(40), toolno varchar(40), shiptono varchar(20) default '',
  primary key (partno, cpartno, toolno));

create view abaproddocu_v as
  select a.partno, a.partdesc, a.sizes, a.unit, u.unitdesc, a.gooddays, a.stbat, a.shortdesc, a.daino, a.mattype,
    a.planmater, a.shiptono, s.vendname as shipto, a.vendno, v.vendname, a.linunit, a.linunitrate, a.lincurcode,
    a.lincurrate, a.linprice
  from abaproddocu a left join abaunit u on a.unit = u.unitno left join aacvend v on a.vendno = v.vendno
    left join aacvend s on a.shiptono = s.vendno;
create view abaprodunit_v as
  select a.partno, a.unit, u.unitdesc, a.unitrate from abaprodunit a left join abaunit u on a.unit = u.unitno;
create view abaproddy_v as select partno, dypartno, baseqty, qty from abaproddy;

-- ---------------------------------------------------------------- stock, production orders, store-in lines
create table astinstore (partno varchar(40), ppartno varchar(40) not null default '', goodqty decimal(18,6) not null default 0,
  onpdqty decimal(18,6) not null default 0, netqty decimal(18,6) not null default 0,
  lasteditdt datetime default current_timestamp, primary key (partno, ppartno));
create table astxlstore (vendno varchar(20), partno varchar(40), ppartno varchar(40) not null default '',
  qty decimal(18,6) not null default 0, primary key (vendno, partno, ppartno));
create table astxlbat (stseqno varchar(38) primary key, partno varchar(40), stbatno varchar(40), vendno varchar(20),
  gooddt datetime, qty decimal(18,6) not null default 0, retqty decimal(18,6) not null default 0);
create table asttotstofh (dodt datetime primary key);
create table apdprodi (seqno uuid primary key default uuid(), pdno varchar(20), sortno int, ppartno varchar(40) default '',
  batno varchar(40) default '', sizeof varchar(40) default '', barqty decimal(18,6) default 0, peeqty decimal(18,6) default 0);
create table apdprodmat (seqno uuid primary key default uuid(), pdseqno varchar(38) default '', sortno int,
  partno varchar(40), partdesc varchar(200), sizes varchar(100), reqqty decimal(18,6) not null default 0,
  recqty decimal(18,6) not null default 0, unit varchar(10), unitrate decimal(18,6) default 1,
  shiptono varchar(20) default '', routetype varchar(10) default '');
create table apiprodi (seqno uuid primary key default uuid(), pdno varchar(20), orefno varchar(20), sendqty decimal(18,6) default 0);
create table ainstoi (seqno uuid primary key default uuid(), instono varchar(20), orefno varchar(20), sendqty decimal(18,6) default 0);
-- batch picks of a confirmed requisition line, sent along with a transferred requisition (filled by agtgetmatflowconfirm_sp)
create table ainstoibatgtget (seqno uuid primary key default uuid(), oseqno uuid, stseqno varchar(38), vendno varchar(20),
  sendqty decimal(18,6) default 0);

-- ---------------------------------------------------------------- alerts, deletion log, company parameters
create table asyalert (refno varchar(20), funcno varchar(40), reffld varchar(40), dotype varchar(40), refby varchar(20),
  refcreateby varchar(20), remark varchar(255), key (funcno, refno));
create table asydellog (refno varchar(20), funcno varchar(40), userno varchar(20), remark varchar(255));
create table asycomppara2 (
  gthavepd tinyint(1) not null default 0, getqtyoversto tinyint(1) not null default 0, bavendsel tinyint(1) not null default 0,
  ifgetvendauto tinyint(1) not null default 0, ifusepeeqty tinyint(1) not null default 0,
  ifgetselpdvend tinyint(1) not null default 0, getpdmatsel tinyint(1) not null default 0,
  ifplanmater tinyint(1) not null default 0, ifautostore tinyint(1) not null default 0,
  ifsizerun tinyint(1) not null default 0, stqtydotlen int not null default 4, inqtydotlen int not null default 4);
-- the one row; getqtyoversto=1 lets a requisition take more than the store holds (0: agtgetmatflowconfirm_sp refuses)
insert into asycomppara2 (getqtyoversto) values (1);

-- ---------------------------------------------------------------- transfer sets
create table agtgettranseth (setid varchar(20) primary key, setname varchar(100), volno varchar(20), remark varchar(255),
  createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp);
create table agtgettranseti (setid varchar(20), webid varchar(100), compid varchar(20), sortno int, volno varchar(20),
  rate decimal(18,6), curcode varchar(10), odotlen int, pdotlen int, key (setid));
create table agmbadtran (funcdesc varchar(100), refno varchar(20), compid varchar(20), ipaddr varchar(100),
  ipport varchar(10), xml longtext, errmsg text, trantype varchar(20));

-- ---------------------------------------------------------------- documents
-- material requisition (材料申领单)
create table agtgetmath (getmatno varchar(20) primary key, refno varchar(40), dodt datetime, doby varchar(20),
  vendno varchar(20), partno varchar(40), pdqty decimal(18,6) default 0, remark varchar(255), note1 varchar(255),
  createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp, tsetid varchar(20) default '',
  dook tinyint(1) not null default 0);
create table agtgetmati (seqno uuid primary key default uuid(), getmatno varchar(20), partno varchar(40), sortno int,
  osortno int, qty decimal(18,6) default 0, unit varchar(10), unitrate decimal(18,6) default 1, orefno varchar(20),
  oseqno varchar(38), batno varchar(40), vendno varchar(20), matseqno varchar(38), matsortno int, remark varchar(255),
  createby varchar(20), lasteditby varchar(20), partdesc varchar(200), sizes varchar(100), ppartno varchar(40) default '',
  routetype varchar(10) default '', pdpartno varchar(40), dyrate decimal(18,6) default 1, sizeof varchar(40),
  dealno int default 0, badno varchar(20), barqty decimal(18,6) default 0, peeqty decimal(18,6) default 0, key (getmatno));
-- batch picks; seqno holds the line's sortno while the line is unsaved, then its GUID text. No key: the unsaved
-- placeholders repeat across documents. agtgetmatibattmp (the shared "pocket") and agtgetbackibat have the same
-- column order, since the code copies rows between them with "select *".
create table agtgetmatibat (seqno varchar(38), stseqno varchar(38), vendno varchar(20), sendqty decimal(18,6) default 0,
  createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp, key (seqno));
create table agtgetmatibattmp like agtgetmatibat;
create table agtgetmathist (getmatno varchar(20), dotype varchar(40), editmode varchar(2), key (getmatno));
create table agtgetmatauto (seqno uuid primary key default uuid(), getmatno varchar(20), sortno int, oseqno varchar(38),
  partno varchar(40), qty decimal(18,6) default 0, vendno varchar(20), posid varchar(40) default '', batno varchar(40) default '',
  dodt datetime, caiji decimal(18,6) default 0, weight decimal(18,6) default 0, remark varchar(255) default '',
  stseqno varchar(38) default '', createby varchar(20), lasteditby varchar(20),
  lasteditdt datetime default current_timestamp, key (getmatno));
create view agtgetmatauto_v as
  select a.*, p.partdesc, v.vendname from agtgetmatauto a left join abaproddocu p on a.partno = p.partno
    left join aacvend v on a.vendno = v.vendno;

-- getback document (登框申领单)
create table agtgetbackh (getbackno varchar(20) primary key, refno varchar(40), dodt datetime, doby varchar(20),
  vendno varchar(20), partno varchar(40), pdqty decimal(18,6) default 0, remark varchar(255), note1 varchar(255),
  createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp,
  dook tinyint(1) not null default 0, toinbackno varchar(20) default '');
create table agtgetbacki (seqno uuid primary key default uuid(), getbackno varchar(20), partno varchar(40), sortno int,
  osortno int, qty decimal(18,6) default 0, unit varchar(10), unitrate decimal(18,6) default 1, orefno varchar(20),
  oseqno varchar(38), batno varchar(40), vendno varchar(20), matseqno varchar(38), matsortno int, remark varchar(255),
  createby varchar(20), lasteditby varchar(20), partdesc varchar(200), sizes varchar(100), ppartno varchar(40) default '',
  routetype varchar(10) default '', pdpartno varchar(40), dyrate decimal(18,6) default 1, sizeof varchar(40),
  dealno int default 0, badno varchar(20), barqty decimal(18,6) default 0, peeqty decimal(18,6) default 0, key (getbackno));
create table agtgetbackibat like agtgetmatibat;
create table agtgetbackhist (getbackno varchar(20), dotype varchar(40), editmode varchar(2), key (getbackno));
create table agtgetbackauto like agtgetmatauto;
alter table agtgetbackauto change getmatno getbackno varchar(20);
create view agtgetbackauto_v as
  select a.*, p.partdesc, v.vendname from agtgetbackauto a left join abaproddocu p on a.partno = p.partno
    left join aacvend v on a.vendno = v.vendno;

-- incoming check / point-return (登框材料入厂点退单)
create table agtgetbackchkh (getbackchkno varchar(20) primary key, refno varchar(40), dodt datetime, doby varchar(20),
  vendno varchar(20), partno varchar(40), pdqty decimal(18,6) default 0, remark varchar(255), note1 varchar(255),
  createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp,
  togetbackno varchar(255) default '', dook tinyint(1) not null default 0);
create table agtgetbackchki (seqno uuid primary key default uuid(), getbackchkno varchar(20), partno varchar(40), sortno int,
  osortno int, qty decimal(18,6) default 0, unit varchar(10), unitrate decimal(18,6) default 1, orefno varchar(20),
  oseqno varchar(38), batno varchar(40), vendno varchar(20), matseqno varchar(38), matsortno int, remark varchar(255),
  createby varchar(20), lasteditby varchar(20), partdesc varchar(200), sizes varchar(100), ppartno varchar(40) default '',
  routetype varchar(10) default '', pdpartno varchar(40), dyrate decimal(18,6) default 1, isochk tinyint(1) not null default 0,
  sizeof varchar(40), barqty decimal(18,6) default 0, peeqty decimal(18,6) default 0, key (getbackchkno));
create table agtgetbackchkibat like agtgetmatibat;
create table agtgetbackchkhist (getbackchkno varchar(20), dotype varchar(40), editmode varchar(2), key (getbackchkno));
-- inspection results per check line; dealno 0 让步采纳, 1 评审让步, 2 拒收; badqty in base units
create table agtgetbackchkchk (backchkno varchar(20), seqno uuid, dealno int not null default 0,
  badqty decimal(18,6) not null default 0, badno varchar(20) default '', createby varchar(20), key (backchkno), key (seqno));

-- tool-in document (报工单)
create table agttoolinh (toolinno varchar(20) primary key, refno varchar(40), dodt datetime, doby varchar(20),
  vendno varchar(20) not null default '', partno varchar(40), pdqty decimal(18,6) default 0, remark varchar(255),
  note1 varchar(255), createby varchar(20), lasteditby varchar(20), lasteditdt datetime default current_timestamp,
  dook tinyint(1) not null default 0);
create table agttoolini (seqno uuid primary key default uuid(), toolinno varchar(20), partno varchar(40), sortno int,
  osortno int, qty decimal(18,6) default 0, unit varchar(10), unitrate decimal(18,6) default 1, orefno varchar(20),
  oseqno varchar(38), batno varchar(40), vendno varchar(20), matseqno varchar(38), matsortno int, remark varchar(255),
  createby varchar(20), lasteditby varchar(20), partdesc varchar(200), sizes varchar(100), ppartno varchar(40) default '',
  routetype varchar(10) default '', pdpartno varchar(40), dyrate decimal(18,6) default 1, sizeof varchar(40),
  dealno int default 0, badno varchar(20), key (toolinno));
create table agttoolinhist (toolinno varchar(20), dotype varchar(40), editmode varchar(2), key (toolinno));

-- ---------------------------------------------------------------- stored procedures
-- Parameters in the order the callers add them; the flow-confirm procedures end with one row whose first column
-- is '' on success or an error code (ExecuteScalar). Quantities are posted in base units (qty*unitrate).
-- ppartno of a stock row: the line's ppartno for route lines (routetype '$'/'#'), else ''.
delimiter //

-- Moves the quantities of temporary table gt_q (partno, ppartno, q) out of the store (astinstore) to vendor
-- p_vendno (astxlstore), or back for p_sign -1, and drops gt_q; shared by the two flow-confirm procedures.
create procedure gt_movestock_sp(p_vendno varchar(20), p_sign int)
begin
  insert ignore astinstore (partno, ppartno) select partno, ppartno from gt_q;
  update astinstore s join gt_q q on s.partno = q.partno and s.ppartno = q.ppartno
    set s.goodqty = s.goodqty - p_sign * q.q, s.onpdqty = s.onpdqty + p_sign * q.q,
        s.netqty = s.netqty - p_sign * q.q, s.lasteditdt = now();
  insert ignore astxlstore (vendno, partno, ppartno) select p_vendno, partno, ppartno from gt_q;
  update astxlstore x join gt_q q on x.vendno = p_vendno and x.partno = q.partno and x.ppartno = q.ppartno
    set x.qty = x.qty + p_sign * q.q;
  drop temporary table gt_q;
end //

-- Posts (doType 1) or takes back (doType 0, only when posted: dook=1) a requisition: stock goes out of the store
-- (astinstore) to the requesting vendor (astxlstore of the header's vendno), the production-order material's
-- received qty and the picked batches' remaining qty (astxlbat.retqty) follow, and the batch picks are copied to
-- ainstoibatgtget for the transfer to other companies. Without getqtyoversto a line over the store's goodqty
-- gives 'er:21'+sortno. HaveFlow is accepted as the callers pass it.
create procedure agtgetmatflowconfirm_sp(p_getmatno varchar(20), p_dotype tinyint, p_haveflow tinyint)
begin
  declare v_vendno varchar(20); declare v_dook tinyint; declare v_sortno int; declare v_sign int;
  set p_getmatno = rtrim(p_getmatno), v_sign = if(p_dotype = 1, 1, -1);
  select vendno, dook into v_vendno, v_dook from agtgetmath where getmatno = p_getmatno;
  if p_dotype = 1 and (select getqtyoversto from asycomppara2 limit 1) = 0 then
    select min(i.sortno) into v_sortno from agtgetmati i left join astinstore s
      on s.partno = i.partno and s.ppartno = if(i.routetype = '', '', i.ppartno)
      where i.getmatno = p_getmatno and ifnull(s.goodqty, 0) < i.qty * i.unitrate;
  end if;
  if v_sortno is not null then
    select concat('er:21', v_sortno) as result;
  elseif v_vendno is null or (p_dotype <> 1 and v_dook = 0) then
    select '' as result;
  else
    drop temporary table if exists gt_q;
    create temporary table gt_q as select partno, if(routetype = '', '', ppartno) as ppartno, sum(qty * unitrate) as q
      from agtgetmati where getmatno = p_getmatno group by 1, 2;
    call gt_movestock_sp(v_vendno, v_sign);
    update apdprodmat m join (select matseqno, sum(qty * unitrate) as q from agtgetmati
        where getmatno = p_getmatno and matseqno <> '' group by matseqno) i on concat('{', m.seqno, '}') = i.matseqno
      set m.recqty = m.recqty + v_sign * i.q / if(m.unitrate = 0, 1, m.unitrate);
    update astxlbat b join (select t.stseqno, sum(t.sendqty) as q from agtgetmatibat t join agtgetmati i
        on t.seqno = cast(i.seqno as char(36)) where i.getmatno = p_getmatno group by t.stseqno) t on b.stseqno = t.stseqno
      set b.retqty = b.retqty - v_sign * t.q;
    delete g from ainstoibatgtget g join agtgetmati i on g.oseqno = i.seqno where i.getmatno = p_getmatno;
    if p_dotype = 1 then
      insert ainstoibatgtget (oseqno, stseqno, vendno, sendqty) select i.seqno, t.stseqno, t.vendno, t.sendqty
        from agtgetmatibat t join agtgetmati i on t.seqno = cast(i.seqno as char(36)) where i.getmatno = p_getmatno;
    end if;
    update agtgetmath set dook = if(p_dotype = 1, 1, 0) where getmatno = p_getmatno;
    select '' as result;
  end if;
end //

-- Posts (doType 1) or takes back (doType 0, only when posted) a getback: the opposite direction of a requisition,
-- the vendor's material comes back into the store; received qty and the batches' remaining qty go back.
create procedure agtgetbackflowconfirm_sp(p_getbackno varchar(20), p_dotype tinyint, p_haveflow tinyint)
begin
  declare v_vendno varchar(20); declare v_dook tinyint; declare v_sign int;
  set p_getbackno = rtrim(p_getbackno), v_sign = if(p_dotype = 1, -1, 1);
  select vendno, dook into v_vendno, v_dook from agtgetbackh where getbackno = p_getbackno;
  if v_vendno is not null and (p_dotype = 1 or v_dook = 1) then
    drop temporary table if exists gt_q;
    create temporary table gt_q as select partno, if(routetype = '', '', ppartno) as ppartno, sum(qty * unitrate) as q
      from agtgetbacki where getbackno = p_getbackno group by 1, 2;
    call gt_movestock_sp(v_vendno, v_sign);
    update apdprodmat m join (select matseqno, sum(qty * unitrate) as q from agtgetbacki
        where getbackno = p_getbackno and matseqno <> '' group by matseqno) i on concat('{', m.seqno, '}') = i.matseqno
      set m.recqty = m.recqty + v_sign * i.q / if(m.unitrate = 0, 1, m.unitrate);
    update astxlbat b join (select t.stseqno, sum(t.sendqty) as q from agtgetbackibat t join agtgetbacki i
        on t.seqno = cast(i.seqno as char(36)) where i.getbackno = p_getbackno group by t.stseqno) t on b.stseqno = t.stseqno
      set b.retqty = b.retqty - v_sign * t.q;
    update agtgetbackh set dook = if(p_dotype = 1, 1, 0) where getbackno = p_getbackno;
  end if;
  select '' as result;
end //

-- (Re)builds the automatic-store allocation rows of a requisition: one per batch pick, or per line without picks.
create procedure agtgetmatautostore_sp(p_getmatno varchar(20))
begin
  set p_getmatno = rtrim(p_getmatno);
  delete from agtgetmatauto where getmatno = p_getmatno;
  insert agtgetmatauto (getmatno, sortno, oseqno, partno, qty, vendno, batno, dodt, stseqno, createby, lasteditby)
    select h.getmatno, row_number() over (order by i.sortno, b.gooddt), upper(cast(i.seqno as char(36))), i.partno,
      ifnull(t.sendqty, i.qty * i.unitrate), ifnull(t.vendno, i.vendno), ifnull(b.stbatno, ifnull(i.batno, '')), h.dodt,
      ifnull(concat('{', t.stseqno, '}'), ''), h.lasteditby, h.lasteditby
    from agtgetmati i join agtgetmath h on h.getmatno = i.getmatno
      left join agtgetmatibat t on t.seqno = cast(i.seqno as char(36)) left join astxlbat b on b.stseqno = t.stseqno
    where i.getmatno = p_getmatno;
end //

-- The same for a getback.
create procedure agtgetbackautostore_sp(p_getbackno varchar(20))
begin
  set p_getbackno = rtrim(p_getbackno);
  delete from agtgetbackauto where getbackno = p_getbackno;
  insert agtgetbackauto (getbackno, sortno, oseqno, partno, qty, vendno, batno, dodt, stseqno, createby, lasteditby)
    select h.getbackno, row_number() over (order by i.sortno, b.gooddt), upper(cast(i.seqno as char(36))), i.partno,
      ifnull(t.sendqty, i.qty * i.unitrate), ifnull(t.vendno, i.vendno), ifnull(b.stbatno, ifnull(i.batno, '')), h.dodt,
      ifnull(concat('{', t.stseqno, '}'), ''), h.lasteditby, h.lasteditby
    from agtgetbacki i join agtgetbackh h on h.getbackno = i.getbackno
      left join agtgetbackibat t on t.seqno = cast(i.seqno as char(36)) left join astxlbat b on b.stseqno = t.stseqno
    where i.getbackno = p_getbackno;
end //

-- Opens the inspection of a check document: one result row per line not yet opened (nothing found bad yet, so
-- every line passes until a result is entered), stamped with the inspecting user; the lines get isochk=1.
-- The inverse is the caller's own "delete agtgetbackchkchk …; update agtgetbackchki set isochk=0 …".
create procedure agtbackchkopenchk_sp(p_backchkno varchar(20), p_userno varchar(20))
begin
  insert agtgetbackchkchk (backchkno, seqno, createby)
    select getbackchkno, seqno, p_userno from agtgetbackchki where getbackchkno = p_backchkno and isochk = 0;
  update agtgetbackchki set isochk = 1 where getbackchkno = p_backchkno;
end //

delimiter ;
