-- The Renraro database (SQLite), applied when its file does not exist, with the plainest seed data.
create table Metadata (License text, SystemIdentity text not null);
insert into Metadata (License, SystemIdentity) values (null, lower(hex(randomblob(16))));

create table Languages (Language text primary key collate nocase, Name text not null, CultureInfoName text, IsActive integer not null);
insert into Languages values ('en', 'English', 'en-US', 1), ('nl', 'Dutch', 'nl-NL', 1), ('de', 'German', 'de-DE', 0);

create table Users (UserId text primary key, Name text, Language text, Role text not null default 'Reader');
insert into Users values ('admin', 'Administrator', 'en', 'Admin'), ('editor', 'Editor', 'nl', 'Editor');

create table Groups (GroupId text primary key, Name text, Description text, IsActive integer not null);
create table GroupUsers (GroupId text not null, UserId text not null, primary key (GroupId, UserId));
insert into Groups values ('editors', 'Editors', 'The editors of the product data', 1);
insert into GroupUsers values ('editors', 'editor');

create table AuditLog (Id integer primary key, Time text not null, UserId text, Source text, Location text, Action text);

-- Remote data sources: a query (Source) run through the connection of RemoteConnections
create table RemoteConnections (ID integer primary key, Name text, ConnectionString text not null, ProviderName text not null default 'Mono.Data.Sqlite');
create table Remotes (ID integer primary key, Name text not null, ConnectionID integer not null references RemoteConnections (ID), IsClusterQuery integer not null default 0, Source text not null);

create table Organizations (ID integer primary key, Name text not null, Abbreviation text, IsActive integer not null default 1);
create table OrganizationUsers (Id integer primary key, OrganizationId integer not null, UserId text not null unique, OrgUserId text not null, Name text, Email text, Roles text,
    Status text not null default 'PendingActivation', ActivationGuid text, ActivationGuidExpiry datetime, PasswordHash text);
create table SupplierPortalSettings (PortalUrl text);

-- Jobs for the application server (it is not part of this site) and the operations asked of them
create table Jobs (ID integer primary key, Name text not null, Parameters text, CreatedBy text, Created datetime not null);
create table JobOperations (ID integer primary key, JobID integer not null, Operation text not null, UserId text, Created datetime not null);

-- Comments on items and the users and organizations they mention
create table NotificationComments (Id integer primary key, ItemId integer not null, FeatureId integer not null, DataLanguage text, Text text, UserId text, OrganizationId integer, Created datetime not null, Modified datetime);
create table NotificationMentions (Id integer primary key, CommentId integer not null, UserId text, OrganizationId integer, IsRead integer not null, Created datetime not null);

-- Features: base features (BaseFeatureID null) and the features of their items
create table Features (ID integer primary key, Name text not null unique collate nocase, BaseFeatureID integer, DataType text not null, IsKey integer not null default 0,
    CanOrderItems integer not null default 0);
insert into Features values (1, 'Product', null, 'String', 0, 0), (2, 'SKU', 1, 'String', 1, 0), (3, 'Description', 1, 'Text', 0, 0), (4, 'Price', 1, 'Number', 0, 0),
    (5, 'Image', 1, 'Image', 0, 0), (6, 'Brand', null, 'String', 0, 1), (7, 'View', null, 'String', 0, 1);

-- Items of a base feature, and their values per feature and language ('' when not localized)
create table Items (ID integer primary key, BaseFeatureID integer not null, ParentID integer not null default 0, OrderNr integer not null default 0,
    SupplierItemStatus text not null default 'INTERNAL');
create table ItemValues (ItemID integer not null, FeatureID integer not null, Language text not null default '', String text, Text text, primary key (ItemID, FeatureID, Language));
insert into Items (ID, BaseFeatureID, ParentID, OrderNr) values (1, 1, 0, 1), (2, 1, 0, 2), (3, 6, 0, 1);
insert into ItemValues values (1, 1, '', 'Chair', null), (1, 2, '', 'CH-1', null), (1, 4, '', '49.95', null), (2, 1, '', 'Table', null), (2, 2, '', 'TA-1', null), (3, 6, '', 'Renraro', null);

-- Configuration trees of the features, the item dependencies among their nodes, and default values per language
create table Configs (ID integer primary key, FeatureID integer not null, ParentID integer, RefID integer not null, OrderNr integer not null, NodeType text not null, ConfigChoice text);
create table ConfigSpecs (ConfigID integer not null, Language text not null, Value text, primary key (ConfigID, Language));

-- Binaries (files and images): their bytes per variant state, and who uploaded an import file
create table Binaries (ID text not null, State text not null, DataType text not null, FileName text, FileExtension text, Modified datetime, Data blob not null, UserName text, primary key (ID, State));

-- Dashboards (users and widget layout as JSON lists) and their widgets (settings and stored result as JSON)
create table Dashboards (Id integer primary key, Type text not null, Name text, UserIds text not null, WidgetIds text not null, ModifiedBy text);
create table DashboardWidgets (Id integer primary key autoincrement, Type text not null, WidgetType text not null, Settings text not null, CreatedBy text, Created datetime not null,
    ModifiedBy text, Modified datetime not null, ResultUpdated datetime not null, Result text, RefreshMode text not null, Title text);

-- Import mapping sets: mappings and settings as JSON
create table ImportMappingSets (Id integer primary key, BaseFeature text not null, Name text, UserName text, IsShared integer not null, Mappings text not null, Settings text not null);

-- Settings objects as JSON under their type's name, and the prompt templates of the AI value generation
create table Settings (Name text primary key, Value text not null);
create table AiValueGenerationTemplates (Id integer primary key, Name text, BaseFeatureId integer not null, FeatureId integer, Prompt text not null);
create table ScheduledTasks (Id integer primary key, Name text not null, IsRunning integer not null default 0, LastRun datetime);
