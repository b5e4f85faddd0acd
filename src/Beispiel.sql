create table Kunden (Nr int primary key, Name nvarchar(100), Ort nvarchar(100));
create table Artikel (Nr int primary key, Bezeichnung nvarchar(100), Preis float);
