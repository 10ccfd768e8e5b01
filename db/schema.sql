-- The PostgreSQL schema that Norrorix.DataAccess reads and writes: the schemas master (reference
-- data) and auth (identities), their tables and the functions that the repositories call.
-- db/setup.sh loads it into a new database.
CREATE EXTENSION IF NOT EXISTS citext;

CREATE SCHEMA master;
CREATE SCHEMA auth;
