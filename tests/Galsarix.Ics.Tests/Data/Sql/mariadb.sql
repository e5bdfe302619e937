-- Test databases for the MariaDB connectors. Tables hold only the columns the connectors' own queries name.
-- Loaded by .ci/hosts-sql.sh into galsarix_ics_zirius and galsarix_ics_enb.
USE galsarix_ics_zirius;
CREATE TABLE kunde (KUNDEID int, NAVN varchar(50), ADRESSE1 varchar(50), ADRESSE2 varchar(50), POSTNRID varchar(10),
  POSTSTED varchar(50), TELEFON varchar(20), ORGNR varchar(20), MOBIL varchar(20), EMAIL varchar(50), LANDID varchar(2));
CREATE TABLE faktjournal (FAKTURANR int, JOURNALNR int, KUNDEID int, NAVN varchar(50), ADRESSE1 varchar(50), ADRESSE2 varchar(50),
  POSTNRID varchar(10), POSTSTED varchar(50), VALUTAID varchar(3), FAKTURADATO date, FORFALLSDATO date, VALUTABELOP decimal(15,2),
  SELGERID varchar(10), KIDREFERANSE varchar(25), KONTANTFAKTURA int);
CREATE TABLE stathode (STATHODEID int, FAKTURANR int, ORDRENR varchar(20), KUNDENSREF varchar(50), VAARESREF varchar(50),
  ANNENREF1 varchar(50), ANNENREF2 varchar(50), VFAKTOR decimal(15,4));
CREATE TABLE statlinje (JOURNALNR int, STATHODEID int, STATLINJENR int, VARENAVN varchar(50), MVAPROSENT decimal(5,2),
  ENHETSPRIS decimal(15,2), RABATTPROSENT decimal(5,2), BELOP decimal(15,2), BELOPINKMVA decimal(15,2), BELOPMVA decimal(15,2),
  AVDELINGID varchar(10), PROSJEKTID varchar(10), ANTALLBESTILT decimal(15,2), VAREID varchar(20), ENHET varchar(10));
CREATE TABLE reskontroposter (RESKONTRONR int, BILAGSNR int, REFERANSENR int, MOTPOSTNR varchar(20), Tekst varchar(50), ART int,
  FORINGSDATO date, FORFALLSDATO date, VALUTABELOP decimal(15,2), BELOP decimal(15,2), VALUTAKODE varchar(3), KID varchar(25));
INSERT INTO kunde VALUES (701, 'Tore Strand', 'Havnegata 1', NULL, '9008', 'Tromsø', '77000000', '999888777', '90000000', 'tore@example.com', 'NO');
INSERT INTO faktjournal VALUES (6001, 1, 701, 'Tore Strand', 'Havnegata 1', NULL, '9008', 'Tromsø', 'NOK', '2024-08-01', '2024-08-15', 1250.40, '000', '60016', 0),
 (6002, 2, 701, 'Tore Strand', 'Havnegata 1', NULL, '9008', 'Tromsø', '', '2024-08-02', '2024-08-16', 500, '12', NULL, 0);
INSERT INTO stathode VALUES (1, 6001, 'O-1', 'Tore', 'Kari', 'R1', NULL, 1), (2, 6002, 'O-2', NULL, NULL, NULL, NULL, 1);
INSERT INTO statlinje VALUES (1, 1, 1, 'Tau', 25, 400, 0, 800, 1000, 200, 'A1', 'P1', 2, 'V1', 'stk'),
 (1, 1, 2, 'Krok', 25, 200, 0, 200, 250, 50, 'A1', 'P1', 1, 'V2', 'stk'),
 (2, 2, 1, 'Garn', 25, 400, 0, 400, 500, 100, 'A1', 'P2', 1, 'V3', 'stk');
INSERT INTO reskontroposter VALUES (701, 6001, 6001, 'M1', 'Faktura 6001', 1, '2024-08-01', '2024-08-15', 1250.40, 1250.40, 'NOK', '60016'),
 (701, 9001, 6001, 'M1', 'Innbetaling', 3, '2024-08-10', NULL, -1250.40, -1250.40, 'NOK', NULL),
 (701, 6002, 6002, 'M2', 'Faktura 6002', 1, '2024-08-02', '2024-08-16', 500, 500, 'NOK', NULL),
 (701, 9002, 6002, 'M2', 'Delbetaling', 3, '2024-08-12', NULL, -200, -200, 'NOK', NULL);

USE galsarix_ics_enb;
CREATE TABLE KUNDE (kundenr int, hotellnr int, fornavn varchar(50), etternavn varchar(50), firma varchar(50), adresse varchar(50),
  postnr varchar(10), poststed varchar(50), land varchar(50), landskode varchar(2), telefonnr varchar(20), mailadresse varchar(50),
  mobile varchar(20), kunde_orgnr varchar(20));
CREATE TABLE FAKTURA (hotellnr int, fakturanr int, fakturabelop decimal(15,2), restbelop decimal(15,2), fakturamva_grunnlag varchar(100),
  fakturamva varchar(100), fakturamva_grunnlag_konto varchar(100), fakturamva_konto varchar(100), fakturaurl varchar(200),
  fakturadato date, betalingsfrist date, kontantfaktura varchar(3), fakturamelding varchar(100), kidnr varchar(25),
  status varchar(20), kundenr int, deres_ref varchar(50));
CREATE TABLE VARER (hotellnr int, varernr int, fakturanr int, referansenr int, ankomst date, avreise date, romtype varchar(20),
  totalrompris decimal(15,2), varerMVA decimal(5,2), salgskonto varchar(10));
CREATE TABLE MINIBARKJOP (hotellnr int, varekjopnr int, varernr int, referansenr int, kjopsdato date, pris decimal(15,2),
  itemMVA decimal(5,2), salgskonto varchar(10), varenavn varchar(50));
CREATE TABLE RESERVASJON (hotellnr int, referansenr int, fakturanr int);
CREATE TABLE BEBOER (hotellnr int, referansenr int, navn varchar(50));
CREATE TABLE INNBETALING (hotellnr int, innbetalingsnr int, fakturanr int, referansenr int, innbetalingsdato date,
  betalingsmetode_ny varchar(20), innbetalingsbelop decimal(15,2), konto varchar(10), kundenr int, galsarix_ref varchar(50));
INSERT INTO KUNDE VALUES (11, 1, 'Anne', 'Dal', NULL, 'Dalveien 1', '0150', 'Oslo', 'Norge', NULL, '22000001', 'anne@example.com', NULL, NULL),
 (12, 1, 'Bjørn', 'Vik', 'Vik AS', 'Vikveien 2', '5003', 'Bergen', 'Norge', 'NO', NULL, NULL, NULL, '912345678');
INSERT INTO FAKTURA VALUES
 (1, 8001, 1146, 0, '800', '146', '3000:800;3010:200', '2710:96;2700:50', 'http://127.0.0.1:18931/8001.pdf', '2024-06-01', '2024-06-15', 'no', 'Opphold', '80019', 'ROMFAKTURA', 11, NULL),
 (1, 8002, 1245, 1245, '1100', '145', '3000:1000;3010:100', '2710:120;2700:25', NULL, '2024-06-02', '2024-06-16', 'no', NULL, NULL, 'OK_NY', 12, 'Lars'),
 (1, 8003, -125, -125, '-100', '-25', '3010:-100', '2700:-25', NULL, '2024-06-03', '2024-06-17', 'no', NULL, NULL, '8002', 12, NULL),
 (2, 8004, 100, 100, '80', '20', '3000:80', '2700:20', NULL, '2024-06-03', '2024-06-17', 'no', NULL, NULL, 'OK_NY', 11, NULL);
INSERT INTO VARER VALUES (1, 1, 8001, 101, '2024-05-30', '2024-06-01', 'Double', 896, 12, '3000'),
 (1, 2, 0, 102, '2024-05-31', '2024-06-02', 'Single', 1120, 12, '3000');
INSERT INTO MINIBARKJOP VALUES (1, 1, 1, 101, '2024-05-31', 250, 25, '3010', 'Vin'), (1, 2, 2, 102, '2024-06-01', 125, 25, '3010', 'Cola');
INSERT INTO RESERVASJON VALUES (1, 101, 8001), (1, 102, 8002);
INSERT INTO BEBOER VALUES (1, 101, 'Anne Dal'), (1, 102, 'Bjørn Vik'), (1, 102, '?');
INSERT INTO INNBETALING VALUES (1, 1, 8001, 101, '2024-06-05', 'Kort', 1146, NULL, 11, NULL),
 (1, 2, 0, 102, '2024-06-06', 'Kontant', 500, NULL, 12, 'ICS-REF-2'),
 (1, 3, 8002, 102, '2024-06-07', 'Bank', 745, NULL, 12, NULL);
