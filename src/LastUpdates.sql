create table LastUpdates (Tabellenname nvarchar(255) primary key, Datum datetime);
