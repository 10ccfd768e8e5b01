-- The PostgreSQL schema that Norrorix.DataAccess reads and writes: the schemas master (reference
-- data) and auth (identities), their tables and the functions that the repositories call.
-- db/setup.sh loads it into a new database.
CREATE EXTENSION IF NOT EXISTS citext;

CREATE SCHEMA master;
CREATE SCHEMA auth;

-- auth: users, registered clients, one-time sign-in codes and tokens.
CREATE TABLE auth.users (
    id            uuid PRIMARY KEY,
    username      text NOT NULL UNIQUE,
    password_hash text NOT NULL,
    display_name  text
);

CREATE TABLE auth.oauth_clients (
    id           uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    client_id    text NOT NULL UNIQUE,
    redirect_uri text,
    name         text,
    require_pkce boolean
);

CREATE TABLE auth.auth_codes (
    code                  text PRIMARY KEY,
    user_id               uuid NOT NULL REFERENCES auth.users (id) ON DELETE CASCADE,
    client_id             uuid NOT NULL REFERENCES auth.oauth_clients (id) ON DELETE CASCADE,
    code_challenge        text,
    code_challenge_method text,
    redirect_uri          text,
    expires_at            timestamptz NOT NULL
);

CREATE TABLE auth.access_tokens (
    token      text PRIMARY KEY,
    user_id    uuid NOT NULL REFERENCES auth.users (id) ON DELETE CASCADE,
    client_id  uuid NOT NULL REFERENCES auth.oauth_clients (id) ON DELETE CASCADE,
    expires_at timestamptz NOT NULL
);

CREATE TABLE auth.refresh_tokens (
    token      text PRIMARY KEY,
    user_id    uuid NOT NULL REFERENCES auth.users (id) ON DELETE CASCADE,
    client_id  uuid NOT NULL REFERENCES auth.oauth_clients (id) ON DELETE CASCADE,
    expires_at timestamptz NOT NULL
);
