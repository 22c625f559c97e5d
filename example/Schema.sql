CREATE TABLE "Countries" (
    "Id" INTEGER NOT NULL PRIMARY KEY,
    "Name" nvarchar
);

CREATE TABLE "Cities" (
    "Id" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar,
    "Version" int NOT NULL,
    "CountryId" int NOT NULL REFERENCES "Countries" ("Id"),
    "CoatOfArms" blob
);

CREATE TABLE "Audits" (
    "Id" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    "AuditDate" datetime NOT NULL,
    "EntityId" int NOT NULL,
    "TypeName" nvarchar,
    "TypeFullName" nvarchar,
    "TypeAssembly" nvarchar,
    "User" nvarchar,
    "Action" int NOT NULL,
    "ActionName" nvarchar
);

CREATE TABLE "__MigrationHistory" (
    "MigrationId" nvarchar(150) NOT NULL,
    "ContextKey" nvarchar(300) NOT NULL,
    "Model" blob NOT NULL,
    "ProductVersion" nvarchar(32) NOT NULL,
    PRIMARY KEY ("MigrationId", "ContextKey")
);
