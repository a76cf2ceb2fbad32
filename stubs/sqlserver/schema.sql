-- Stand-in for SQL Server: the tables of a company's ERP database that ImportDatasetsService reads,
-- with only the columns its SELECTs name. Loaded into SQLite by sample.py; server.py serves it.
CREATE TABLE TabCzmeny (ID INTEGER PRIMARY KEY, platnostTPV INTEGER, datum DATETIME);
CREATE TABLE TabKmenZbozi (ID INTEGER PRIMARY KEY, CisloZbozi NVARCHAR, Nazev1 NVARCHAR,
    SkupZbo INTEGER, Dilec INTEGER, material INTEGER);
CREATE TABLE TabZakazModif (ID INTEGER PRIMARY KEY);
CREATE TABLE TabCVariant (ID INTEGER PRIMARY KEY);
CREATE TABLE TabKvazby (ID INTEGER PRIMARY KEY, vyssi INTEGER, nizsi INTEGER, mnozstvi FLOAT, ZmenaOd INTEGER,
    ZmenaDo INTEGER, IDZakazModif INTEGER, IDVarianta INTEGER);
CREATE TABLE TabCPraco (ID INTEGER PRIMARY KEY);
CREATE TABLE TabPostup (ID INTEGER PRIMARY KEY, dilec INTEGER, nazev NVARCHAR, tac_N FLOAT, ZmenaOd INTEGER,
    ZmenaDo INTEGER, pracoviste INTEGER, IDZakazModif INTEGER);
CREATE TABLE TabStavSkladu (ID INTEGER PRIMARY KEY, IDkmenZbozi INTEGER);
CREATE TABLE TabPohybyZbozi (ID INTEGER PRIMARY KEY, IDZboSklad INTEGER, DruhPohybuZbo INTEGER, mnozstvi FLOAT,
    mnozstviDruhove FLOAT, skutecneDatReal_X DATETIME, skutecneDatReal_Y INTEGER, skutecneDatReal_M INTEGER,
    skutecneDatReal_D INTEGER, CisloZakazky NVARCHAR);
CREATE TABLE TabZakazka (ID INTEGER PRIMARY KEY);
CREATE TABLE TabPrikaz (ID INTEGER PRIMARY KEY, RadaPrikaz NVARCHAR, IDPrikazVyssi INTEGER, IDTabKmen INTEGER,
    IDZakazka INTEGER, IDZakazModif INTEGER, kusy_ciste FLOAT, kusy_zad FLOAT, kusy_odved FLOAT, kusy_zmet FLOAT,
    plan_zadani DATETIME, plan_ukonceni DATETIME, zadani_X DATETIME, ukonceni_X DATETIME);
CREATE TABLE TabZakazModifDilce (IDZakazModif INTEGER, IDKmenZbozi INTEGER);
CREATE TABLE TabZKalkulace (ID INTEGER PRIMARY KEY, Dilec INTEGER, Celkem FLOAT);
