-- Test database for the PostgreSQL connectors and the ODBC connectors run over the PostgreSQL ODBC driver.
-- Tables hold only the columns the connectors' own queries name. Loaded by .ci/hosts-sql.sh.
CREATE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement AS 'SELECT coalesce($1, $2)' LANGUAGE sql;

-- EcsRetail
CREATE SCHEMA custord;
CREATE SCHEMA customer;
CREATE TABLE custord.entity (primaryid text, entitydate date, paydate date, total numeric, payed numeric, vat numeric,
  customerlabel text, customerprimid text, customerid int, type text, siteid text);
CREATE TABLE customer.customeradress (customerid int, isdefault boolean, adress_1 text, adress_2 text, adress_3 text,
  postalcode text, city text, country text);
INSERT INTO custord.entity VALUES
 ('1001', '2024-01-10', '2024-01-24', 125, 0, 25, 'Ola Hansen', '501', 1, 'ECS_InvoiceNormal', '1'),
 ('1002', '2024-01-11', '2024-01-25', 250, 250, 50, 'Ola Hansen', '501', 1, 'ECS_InvoiceNormal', '1'),
 ('1003', '2024-01-12', '2024-01-26', -125, -125, -25, 'Ola Hansen', '501', 1, 'ECS_InvoiceCredit', '1'),
 ('1004', '2024-01-12', '2024-01-26', 99, 0, 0, 'Ola Hansen', '501', 1, 'ECS_InvoiceNormal', '9999'),
 ('1005', '2024-01-12', '2024-01-26', 99, 0, 0, 'Ola Hansen', '501', 1, 'ECS_InvoiceNormal', '12X');
INSERT INTO customer.customeradress VALUES (1, true, 'Storgata 1', NULL, NULL, '0150', 'Oslo', 'Norge'),
 (1, false, 'Old road 2', NULL, NULL, '0151', 'Oslo', 'Norge');

-- Winassist
CREATE SCHEMA verkstad;
CREATE TABLE verkstad.fakturah (rowid int, fakturanr int, kundnr text, datum date, forfalldat date, betalare text,
  betcoadr text, betgata text, betpostnr text, betort text, bettelefon text, exklmoms numeric, sjalvriske numeric,
  moms numeric, totsumma numeric, kreditfakturanr int, driftstalleid int);
INSERT INTO verkstad.fakturah VALUES
 (1, 2001, '601', '2024-02-01', '2024-03-01', 'Eva Berg', NULL, 'Kungsgatan 2', '11122', 'Stockholm', '08-123', 800, 200, 250, 1250, NULL, 1),
 (2, 2002, '601', '2024-02-02', '2024-03-02', 'Eva Berg', 'c/o Lund', 'Kungsgatan 2', '11122', 'Stockholm', NULL, 400, 0, 100, 500, NULL, 1),
 (3, 2003, '601', '2024-02-03', '2024-03-03', 'Eva Berg', NULL, 'Kungsgatan 2', '11122', 'Stockholm', NULL, 400, 0, 100, 500, 2002, 1),
 (4, 2004, '602', '2024-02-03', '2024-03-03', 'Per Ek', NULL, 'Gata 3', '11123', 'Stockholm', NULL, 80, 0, 20, 100, NULL, 2);

-- IsPremium (ODBC)
CREATE TABLE is_faktura (primarykey text, fakturanr int, kreditnota_nr int, fakturadato date, forfallsdato date,
  fakturareferanse text, totalt numeric, moms numeric, netto numeric, kundeid text);
CREATE TABLE kunde (primarykey text, overf_nr text, kundenr text, navn text, telefon_nr text, epost text, foretaksnr text,
  adr1 text, adr2 text, gate_adr text, post_nr text, sted text, is_siteid int);
CREATE TABLE is_syskeys (keyfield text, keyvalue text, is_siteid int);
CREATE TABLE bilag (primarykey text, fakturaid text);
CREATE TABLE ubilag (bilagid text, vareid text, vare_beskrivelse text, vare_enhet text, alt_vnr text, dato date,
  moms numeric, sm2 numeric, sm3 numeric, antall numeric, vare_pris numeric);
CREATE TABLE vare (primarykey text, konto text);
INSERT INTO is_faktura VALUES ('F1', 3001, 0, '2024-03-01', '2024-03-15', 'Ref A', 125, 25, 100, 'K1'),
 ('F2', 3002, 0, '2024-03-02', '2024-03-16', NULL, 250, 50, 200, 'K2'),
 ('F3', 3003, 3004, '2024-03-03', '2024-03-17', NULL, -125, -25, -100, 'K1');
INSERT INTO kunde VALUES ('K1', '70001', '12', 'Kari Nord', '22334455', 'kari@example.com', NULL, NULL, NULL, 'Veien 1' || chr(13) || chr(10) || 'Bygg B', '0150', 'Oslo', 1),
 ('K2', NULL, '13', 'Nils Sør', NULL, NULL, '987654321', 'Gata 2', NULL, NULL, '5003', 'Bergen', 1);
INSERT INTO is_syskeys VALUES ('BRUK_KID', '1', 1), ('KID', '6', 1);
INSERT INTO bilag VALUES ('B1', 'F1'), ('B2', 'F2');
INSERT INTO ubilag VALUES ('B1', 'V1', 'Service', 'stk', 'S-1', '2024-03-01', 25, 100, 125, 1, 100),
 ('B2', 'V1', 'Service', 'stk', 'S-1', '2024-03-02', 25, 100, 125, 1, 100),
 ('B2', 'V2', 'Parts', 'stk', 'P-1', '2024-03-02', 25, 100, 125, 2, 50);
INSERT INTO vare VALUES ('V1', '3000'), ('V2', '3010');

-- Bas2000 (ODBC): dates are yyyyMMdd numbers, VAT rates are fractions
CREATE SCHEMA basdata;
CREATE TABLE basdata.ofordha (ohonr int, ohkli int, ohfknr text, ohvlkd text, ohffdt int, ohfadt int, ohfanr int,
  ohkbes text, ohbrab numeric, ohbetb text);
CREATE TABLE basdata.orderic (olonr int, olkli int, oltxt1 text, oltxt2 text, olalev numeric, olbprs numeric, olbbel numeric,
  ol3rbl numeric, olpmva numeric, ol3r01 numeric, olkthv int, olkvbl numeric);
CREATE TABLE basdata.reresk (rnr text, rkli int, rnavn text, radr1 text, radr2 text, rnrstd text, rtlfnr text);
CREATE TABLE basdata.reresx (rnr text, rkli int, repost text, rmreg text);
INSERT INTO basdata.ofordha VALUES (11, 1, '801', 'NOK', 20240420, 20240405, 4001, 'PO-9', 10, 'K'),
 (12, 1, '801', 'NOK', 20240420, 20240405, 4001, NULL, 0, 'K'),
 (13, 1, '802', 'NOK', 20240421, 20240406, 4002, NULL, 0, 'K'),
 (14, 2, '802', 'NOK', 20240421, 20240406, 4003, NULL, 0, 'K');
INSERT INTO basdata.orderic VALUES (11, 1, 'Bolt', 'M8', 10, 10, 100, 0, 0.25, 0, 0, 0),
 (11, 1, 'Nut', NULL, 10, 5, 50, 0, 0.25, 0, 1, -20),
 (12, 1, 'Washer', NULL, 1, 40, 40, 0, 0.25, 0, 0, 0),
 (13, 1, 'Screw', NULL, 4, 25, 100, 0, 0.25, 0, 0, 0),
 (14, 2, 'Other client', NULL, 1, 1, 1, 0, 0.25, 0, 0, 0);
INSERT INTO basdata.reresk VALUES ('801', 1, 'Bygg AS', 'Postboks 1', NULL, '0150 OSLO', '22000000'),
 ('802', 1, 'Rør AS', 'Rørveien 2', NULL, '5003 BERGEN', NULL);
INSERT INTO basdata.reresx VALUES ('801', 1, 'post@bygg.example', '912345678');

-- Insoft (ODBC): one row per invoice line
CREATE SCHEMA dba;
CREATE TABLE dba.special_v_melvilio_zenmetro_factoring (Klientnr int, Klientnavn text, Kundenavn text, Kundenummer text,
  Adresse1 text, Postnummer text, Poststed text, epost text, orgnr text, Telefon text, Fakturatype int, Fakturanr int,
  Fakturadato date, Betalingsbetingelse text, Forfallsdato date, KundensRef text, Merking text, FakturabelopAvrundet numeric,
  Avrunding numeric, KID text, VårReferanse text, Rabatt numeric, Dato_Rab_Forfall text, Landkode text, Valutakode text,
  produktid text, Produktnavn text, Antall numeric, Enhet text, PrisValutaeksmva numeric, Mvapct numeric, BeløpEksMva numeric,
  TekstEtter text, TekstFør text, ordrenr text, ordredato date);
INSERT INTO dba.special_v_melvilio_zenmetro_factoring VALUES
 (1, 'Klient', 'Lise Vik', '901', 'Fjordveien 3', '6800', 'Førde', NULL, NULL, NULL, 1, 5001, '2024-05-02', '14 dager', '2024-05-16', NULL, 'M1', 375, 0, '0050016', 'Per', 0, NULL, 'NO', 'NOK', 'P1', 'Produkt', 2, 'stk', 50, 25, 100, 'Takk', 'Hei', 'O1', '2024-05-01'),
 (1, 'Klient', 'Lise Vik', '901', 'Fjordveien 3', '6800', 'Førde', NULL, NULL, NULL, 1, 5001, '2024-05-02', '14 dager', '2024-05-16', NULL, 'M1', 375, 0, '0050016', 'Per', 0, NULL, 'NO', 'NOK', 'P2', 'Produkt', 1, 'stk', 200, 25, 200, 'Takk', 'Hei', 'O1', '2024-05-01'),
 (1, 'Klient', 'Ole Li', '902', 'Elvegata 5', '6800', 'Førde', NULL, NULL, NULL, 1, 5002, '2024-05-03', '14 dager', '2024-05-17', NULL, NULL, 125, 0, NULL, NULL, 0, NULL, 'NO', 'NOK', 'P1', 'Produkt', 1, 'stk', 100, 25, 100, NULL, NULL, 'O2', '2024-05-02');

-- Sap (ODBC): open (BSID) and cleared (BSAD) customer items
CREATE SCHEMA sap;
CREATE TABLE sap.bsid (bukrs text, vbeln text, bldat text, zfbdt text, zbd1t int, wrbtr numeric, waers text, zuonr text,
  blart text, kunnr text, shkzg text, sgtxt text);
CREATE TABLE sap.bsad (LIKE sap.bsid);
CREATE TABLE sap.kna1 (kunnr text, name1 text, stras text, pstlz text, ort01 text);
INSERT INTO sap.bsid VALUES ('1000', '0090000001', '20240601', '20240601', 14, 500, 'NOK', '000900000019', 'RV', '0000100001', 'S', 'Open'),
 ('1000', '0090000003', '20240603', '20240603', 14, 200, 'NOK', NULL, 'RV', '0000100001', 'H', 'Credit'),
 ('1000', '0090000004', '20240603', '20240603', 14, 999, 'NOK', NULL, 'DZ', '0000100001', 'S', 'Payment');
INSERT INTO sap.bsad VALUES ('1000', '0090000002', '20240602', '20240602', 30, 300, 'NOK', NULL, 'RV', '0000100002', 'S', 'Cleared');
INSERT INTO sap.kna1 VALUES ('0000100001', 'Sap Kunde AS', 'Sapveien 1', '0150', 'Oslo'), ('0000100002', 'Annen AS', 'Vei 2', '0151', 'Oslo');
