-- The Renraro database (SQLite), applied when its file does not exist, with the plainest seed data.
create table Metadata (License text);
insert into Metadata (License) values (null);

create table Languages (Language text primary key collate nocase, Name text not null, CultureInfoName text, IsActive integer not null);
insert into Languages values ('en', 'English', 'en-US', 1), ('nl', 'Dutch', 'nl-NL', 1), ('de', 'German', 'de-DE', 0);

create table Users (UserId text primary key, Name text, Language text);
insert into Users values ('admin', 'Administrator', 'en'), ('editor', 'Editor', 'nl');

create table Groups (GroupId text primary key, Name text, Description text, IsActive integer not null);
create table GroupUsers (GroupId text not null, UserId text not null, primary key (GroupId, UserId));
insert into Groups values ('editors', 'Editors', 'The editors of the product data', 1);
insert into GroupUsers values ('editors', 'editor');

create table AuditLog (Id integer primary key, Time text not null, UserId text, Source text, Location text, Action text);

-- Remote data sources: a query (Source) run through the connection of RemoteConnections
create table RemoteConnections (ID integer primary key, Name text, ConnectionString text not null, ProviderName text not null default 'Mono.Data.Sqlite');
create table Remotes (ID integer primary key, Name text not null, ConnectionID integer not null references RemoteConnections (ID), IsClusterQuery integer not null default 0, Source text not null);

create table Organizations (ID integer primary key, Name text not null);

-- Comments on items and the users and organizations they mention
create table NotificationComments (Id integer primary key, ItemId integer not null, FeatureId integer not null, DataLanguage text, Text text, UserId text, OrganizationId integer, Created datetime not null, Modified datetime);
create table NotificationMentions (Id integer primary key, CommentId integer not null, UserId text, OrganizationId integer, IsRead integer not null, Created datetime not null);
