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

-- master: countries, provinces and cities. Lists and details carry the joined parent's columns;
-- create, update and delete return the number of rows they touched.
CREATE TABLE master.country (
    country_code      text PRIMARY KEY,
    country_name      text NOT NULL,
    is_active         boolean NOT NULL DEFAULT true,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE TABLE master.province (
    province_id       serial PRIMARY KEY,
    province_name     text NOT NULL,
    country_code      text NOT NULL REFERENCES master.country (country_code),
    is_active         boolean NOT NULL DEFAULT true,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE TABLE master.city (
    city_id           serial PRIMARY KEY,
    city_name         text NOT NULL,
    province_id       integer NOT NULL REFERENCES master.province (province_id),
    is_active         boolean NOT NULL DEFAULT true,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE FUNCTION master.fn_country_get_all() RETURNS SETOF master.country LANGUAGE sql STABLE AS $$
    SELECT * FROM master.country ORDER BY country_code
$$;

CREATE FUNCTION master.fn_country_get_by_code(p_code text) RETURNS SETOF master.country LANGUAGE sql STABLE AS $$
    SELECT * FROM master.country WHERE country_code = p_code
$$;

CREATE FUNCTION master.fn_country_check_code_exists(p_code text) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.country WHERE country_code = p_code)
$$;

CREATE FUNCTION master.fn_country_lookup(p_status boolean)
RETURNS TABLE (country_code text, country_name text, is_active boolean) LANGUAGE sql STABLE AS $$
    SELECT c.country_code, c.country_name, c.is_active FROM master.country c
    WHERE c.is_active = p_status ORDER BY c.country_name
$$;

CREATE FUNCTION master.fn_country_create(p_code text, p_name text, p_is_active boolean, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        INSERT INTO master.country (country_code, country_name, is_active, created_by, created_datetime)
        VALUES (p_code, p_name, p_is_active, p_current_user, now()) RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_country_update(p_code text, p_name text, p_is_active boolean, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        UPDATE master.country SET country_name = p_name, is_active = p_is_active,
            modified_by = p_current_user, modified_datetime = now()
        WHERE country_code = p_code RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_country_delete(p_code text) RETURNS integer LANGUAGE sql AS $$
    WITH done AS (DELETE FROM master.country WHERE country_code = p_code RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_province_get_all()
RETURNS TABLE (province_id integer, province_name text, is_active boolean, created_by text, created_datetime timestamptz,
               modified_by text, modified_datetime timestamptz, country_code text, country_name text)
LANGUAGE sql STABLE AS $$
    SELECT p.province_id, p.province_name, p.is_active, p.created_by, p.created_datetime, p.modified_by, p.modified_datetime,
           c.country_code, c.country_name
    FROM master.province p JOIN master.country c ON c.country_code = p.country_code
    ORDER BY p.province_id
$$;

CREATE FUNCTION master.fn_province_get_by_id(p_id integer)
RETURNS TABLE (province_id integer, province_name text, is_active boolean, created_by text, created_datetime timestamptz,
               modified_by text, modified_datetime timestamptz, country_code text, country_name text, country_status boolean,
               country_created_by text, country_created_datetime timestamptz, country_modified_by text,
               country_modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT p.province_id, p.province_name, p.is_active, p.created_by, p.created_datetime, p.modified_by, p.modified_datetime,
           c.country_code, c.country_name, c.is_active, c.created_by, c.created_datetime, c.modified_by, c.modified_datetime
    FROM master.province p JOIN master.country c ON c.country_code = p.country_code
    WHERE p.province_id = p_id
$$;

CREATE FUNCTION master.fn_province_check_id_exists(p_id integer) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.province WHERE province_id = p_id)
$$;

CREATE FUNCTION master.fn_province_lookup(p_status boolean, p_country_code text)
RETURNS TABLE (province_id integer, province_name text) LANGUAGE sql STABLE AS $$
    SELECT p.province_id, p.province_name FROM master.province p
    WHERE p.is_active = p_status AND (p_country_code IS NULL OR p.country_code = p_country_code)
    ORDER BY p.province_name
$$;

CREATE FUNCTION master.fn_province_create(p_id integer, p_name text, p_is_active boolean, p_country_code text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        INSERT INTO master.province (province_id, province_name, is_active, country_code, created_by, created_datetime)
        VALUES (COALESCE(p_id, nextval('master.province_province_id_seq')), p_name, p_is_active, p_country_code,
                p_current_user, now()) RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_province_update(p_id integer, p_name text, p_is_active boolean, p_country_code text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        UPDATE master.province SET province_name = p_name, is_active = p_is_active, country_code = p_country_code,
            modified_by = p_current_user, modified_datetime = now()
        WHERE province_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_province_delete(p_id integer) RETURNS integer LANGUAGE sql AS $$
    WITH done AS (DELETE FROM master.province WHERE province_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_city_get_all()
RETURNS TABLE (city_id integer, city_name text, is_active boolean, province_id integer, province_name text, created_by text,
               created_datetime timestamptz, modified_by text, modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT c.city_id, c.city_name, c.is_active, p.province_id, p.province_name, c.created_by, c.created_datetime,
           c.modified_by, c.modified_datetime
    FROM master.city c JOIN master.province p ON p.province_id = c.province_id
    ORDER BY c.city_id
$$;

CREATE FUNCTION master.fn_city_get_by_id(p_id integer)
RETURNS TABLE (city_id integer, city_name text, is_active boolean, created_by text, created_datetime timestamptz,
               modified_by text, modified_datetime timestamptz, province_id integer, province_name text,
               province_status boolean, province_created_by text, province_created_datetime timestamptz,
               province_modified_by text, province_modified_datetime timestamptz, country_code text, country_name text,
               country_status boolean, country_created_by text, country_created_datetime timestamptz,
               country_modified_by text, country_modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT c.city_id, c.city_name, c.is_active, c.created_by, c.created_datetime, c.modified_by, c.modified_datetime,
           p.province_id, p.province_name, p.is_active, p.created_by, p.created_datetime, p.modified_by, p.modified_datetime,
           n.country_code, n.country_name, n.is_active, n.created_by, n.created_datetime, n.modified_by, n.modified_datetime
    FROM master.city c
    JOIN master.province p ON p.province_id = c.province_id
    JOIN master.country n ON n.country_code = p.country_code
    WHERE c.city_id = p_id
$$;

CREATE FUNCTION master.fn_city_check_id_exists(p_id integer) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.city WHERE city_id = p_id)
$$;

CREATE FUNCTION master.fn_city_lookup(p_status boolean, p_province_id integer)
RETURNS TABLE (city_id integer, city_name text) LANGUAGE sql STABLE AS $$
    SELECT c.city_id, c.city_name FROM master.city c
    WHERE c.is_active = p_status AND (p_province_id IS NULL OR c.province_id = p_province_id)
    ORDER BY c.city_name
$$;

CREATE FUNCTION master.fn_city_create(p_id integer, p_name text, p_is_active boolean, p_province_id integer, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        INSERT INTO master.city (city_id, city_name, is_active, province_id, created_by, created_datetime)
        VALUES (COALESCE(p_id, nextval('master.city_city_id_seq')), p_name, p_is_active, p_province_id,
                p_current_user, now()) RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_city_update(p_id integer, p_name text, p_is_active boolean, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        UPDATE master.city SET city_name = p_name, is_active = p_is_active,
            modified_by = p_current_user, modified_datetime = now()
        WHERE city_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_city_delete(p_id integer) RETURNS integer LANGUAGE sql AS $$
    WITH done AS (DELETE FROM master.city WHERE city_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

-- master: terminals, their areas, the outlets in those areas, and prices. Ids are uuids, taken as
-- sent and made here when NULL.
CREATE TABLE master.terminal (
    terminal_id       uuid PRIMARY KEY,
    name              text NOT NULL,
    is_active         boolean NOT NULL DEFAULT true,
    remark            text,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE TABLE master.terminal_area (
    terminal_area_id  uuid PRIMARY KEY,
    terminal_id       uuid NOT NULL REFERENCES master.terminal (terminal_id),
    name              text NOT NULL,
    is_active         boolean NOT NULL DEFAULT true,
    remark            text,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE TABLE master.outlet (
    outlet_id         uuid PRIMARY KEY,
    terminal_area_id  uuid NOT NULL REFERENCES master.terminal_area (terminal_area_id),
    name              text NOT NULL,
    floor             text,
    unit_no           text,
    is_active         boolean NOT NULL DEFAULT true,
    remark            text,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE TABLE master.price (
    id                uuid PRIMARY KEY,
    name              text NOT NULL,
    is_active         boolean NOT NULL DEFAULT true,
    remark            text,
    base_price        numeric NOT NULL DEFAULT 0,
    admin_fee         numeric NOT NULL DEFAULT 0,
    other_fee         numeric NOT NULL DEFAULT 0,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE FUNCTION master.fn_terminal_get_by_id(p_id uuid) RETURNS SETOF master.terminal LANGUAGE sql STABLE AS $$
    SELECT * FROM master.terminal WHERE terminal_id = p_id
$$;

CREATE FUNCTION master.fn_terminal_check_id_exists(p_id uuid) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.terminal WHERE terminal_id = p_id)
$$;

CREATE FUNCTION master.fn_terminal_check_name_exists(p_name citext) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.terminal WHERE name::citext = p_name)
$$;

CREATE FUNCTION master.fn_terminal_lookup(p_status boolean) RETURNS TABLE (terminal_id uuid, name text)
LANGUAGE sql STABLE AS $$
    SELECT t.terminal_id, t.name FROM master.terminal t WHERE t.is_active = p_status ORDER BY t.name
$$;

CREATE FUNCTION master.fn_terminal_create(p_id uuid, p_name text, p_is_active boolean, p_remark text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        INSERT INTO master.terminal (terminal_id, name, is_active, remark, created_by, created_datetime)
        VALUES (COALESCE(p_id, gen_random_uuid()), p_name, p_is_active, p_remark, p_current_user, now()) RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_terminal_update(p_id uuid, p_name text, p_is_active boolean, p_remark text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        UPDATE master.terminal SET name = p_name, is_active = p_is_active, remark = p_remark,
            modified_by = p_current_user, modified_datetime = now()
        WHERE terminal_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_terminal_delete(p_id uuid) RETURNS integer LANGUAGE sql AS $$
    WITH done AS (DELETE FROM master.terminal WHERE terminal_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_terminal_area_get_all()
RETURNS TABLE (terminal_area_id uuid, name text, remark text, terminal_id uuid, terminal_name text, created_by text,
               created_datetime timestamptz, modified_by text, modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT a.terminal_area_id, a.name, a.remark, t.terminal_id, t.name, a.created_by, a.created_datetime,
           a.modified_by, a.modified_datetime
    FROM master.terminal_area a JOIN master.terminal t ON t.terminal_id = a.terminal_id
    ORDER BY a.name, a.terminal_area_id
$$;

CREATE FUNCTION master.fn_terminal_area_get_by_id(p_id uuid)
RETURNS TABLE (terminal_area_id uuid, name text, is_active boolean, remark text, created_by text, created_datetime timestamptz,
               modified_by text, modified_datetime timestamptz, terminal_id uuid, terminal_name text, terminal_status boolean,
               terminal_remark text, terminal_created_by text, terminal_created_datetime timestamptz,
               terminal_modified_by text, terminal_modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT a.terminal_area_id, a.name, a.is_active, a.remark, a.created_by, a.created_datetime, a.modified_by,
           a.modified_datetime, t.terminal_id, t.name, t.is_active, t.remark, t.created_by, t.created_datetime,
           t.modified_by, t.modified_datetime
    FROM master.terminal_area a JOIN master.terminal t ON t.terminal_id = a.terminal_id
    WHERE a.terminal_area_id = p_id
$$;

CREATE FUNCTION master.fn_terminal_area_check_id_exists(p_id uuid) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.terminal_area WHERE terminal_area_id = p_id)
$$;

CREATE FUNCTION master.fn_terminal_area_lookup(p_status boolean, p_terminal_id uuid)
RETURNS TABLE (terminal_area_id uuid, name text) LANGUAGE sql STABLE AS $$
    SELECT a.terminal_area_id, a.name FROM master.terminal_area a
    WHERE a.is_active = p_status AND (p_terminal_id IS NULL OR a.terminal_id = p_terminal_id)
    ORDER BY a.name
$$;

CREATE FUNCTION master.fn_terminal_area_create(p_id uuid, p_terminal_id uuid, p_name text, p_is_active boolean, p_remark text,
                                               p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        INSERT INTO master.terminal_area (terminal_area_id, terminal_id, name, is_active, remark, created_by, created_datetime)
        VALUES (COALESCE(p_id, gen_random_uuid()), p_terminal_id, p_name, p_is_active, p_remark, p_current_user, now())
        RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_terminal_area_update(p_id uuid, p_name text, p_is_active boolean, p_remark text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        UPDATE master.terminal_area SET name = p_name, is_active = p_is_active, remark = p_remark,
            modified_by = p_current_user, modified_datetime = now()
        WHERE terminal_area_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_terminal_area_delete(p_id uuid) RETURNS integer LANGUAGE sql AS $$
    WITH done AS (DELETE FROM master.terminal_area WHERE terminal_area_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_outlet_get_all()
RETURNS TABLE (outlet_id uuid, name text, floor text, unit_no text, is_active boolean, remark text, created_by text,
               created_datetime timestamptz, modified_by text, modified_datetime timestamptz, terminal_area_id uuid,
               terminal_area_name text)
LANGUAGE sql STABLE AS $$
    SELECT o.outlet_id, o.name, o.floor, o.unit_no, o.is_active, o.remark, o.created_by, o.created_datetime,
           o.modified_by, o.modified_datetime, a.terminal_area_id, a.name
    FROM master.outlet o JOIN master.terminal_area a ON a.terminal_area_id = o.terminal_area_id
    ORDER BY o.name, o.outlet_id
$$;

CREATE FUNCTION master.fn_outlet_get_by_id(p_id uuid)
RETURNS TABLE (outlet_id uuid, name text, floor text, unit_no text, is_active boolean, remark text, created_by text,
               created_datetime timestamptz, modified_by text, modified_datetime timestamptz, terminal_area_id uuid,
               terminal_id uuid, terminal_area_name text, terminal_area_status boolean, terminal_area_remark text,
               terminal_area_created_by text, terminal_area_created_datetime timestamptz, terminal_area_modified_by text,
               terminal_area_modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT o.outlet_id, o.name, o.floor, o.unit_no, o.is_active, o.remark, o.created_by, o.created_datetime,
           o.modified_by, o.modified_datetime, a.terminal_area_id, a.terminal_id, a.name, a.is_active, a.remark,
           a.created_by, a.created_datetime, a.modified_by, a.modified_datetime
    FROM master.outlet o JOIN master.terminal_area a ON a.terminal_area_id = o.terminal_area_id
    WHERE o.outlet_id = p_id
$$;

CREATE FUNCTION master.fn_outlet_check_id_exists(p_id uuid) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.outlet WHERE outlet_id = p_id)
$$;

CREATE FUNCTION master.fn_outlet_lookup(p_status boolean, p_outlet_id uuid)
RETURNS TABLE (outlet_id uuid, name text) LANGUAGE sql STABLE AS $$
    SELECT o.outlet_id, o.name FROM master.outlet o
    WHERE o.is_active = p_status AND (p_outlet_id IS NULL OR o.outlet_id = p_outlet_id)
    ORDER BY o.name
$$;

CREATE FUNCTION master.fn_outlet_create(p_id uuid, p_terminal_area_id uuid, p_name text, p_floor text, p_unit_no text,
                                        p_is_active boolean, p_remark text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        INSERT INTO master.outlet (outlet_id, terminal_area_id, name, floor, unit_no, is_active, remark, created_by,
                                   created_datetime)
        VALUES (COALESCE(p_id, gen_random_uuid()), p_terminal_area_id, p_name, p_floor, p_unit_no, p_is_active, p_remark,
                p_current_user, now())
        RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_outlet_update(p_id uuid, p_name text, p_floor text, p_unit_no text, p_is_active boolean, p_remark text,
                                        p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        UPDATE master.outlet SET name = p_name, floor = p_floor, unit_no = p_unit_no, is_active = p_is_active,
            remark = p_remark, modified_by = p_current_user, modified_datetime = now()
        WHERE outlet_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_outlet_delete(p_id uuid) RETURNS integer LANGUAGE sql AS $$
    WITH done AS (DELETE FROM master.outlet WHERE outlet_id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_price_get_all()
RETURNS TABLE (id uuid, name text, base_price numeric, admin_fee numeric, other_fee numeric, is_active boolean,
               created_by text, created_datetime timestamptz, modified_by text, modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT p.id, p.name, p.base_price, p.admin_fee, p.other_fee, p.is_active, p.created_by, p.created_datetime,
           p.modified_by, p.modified_datetime
    FROM master.price p ORDER BY p.name, p.id
$$;

CREATE FUNCTION master.fn_price_get_by_id(p_id uuid) RETURNS SETOF master.price LANGUAGE sql STABLE AS $$
    SELECT * FROM master.price WHERE id = p_id
$$;

CREATE FUNCTION master.fn_price_check_id_exists(p_id uuid) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.price WHERE id = p_id)
$$;

CREATE FUNCTION master.fn_price_lookup(p_status boolean)
RETURNS TABLE (id uuid, name text, base_price numeric, admin_fee numeric, other_fee numeric) LANGUAGE sql STABLE AS $$
    SELECT p.id, p.name, p.base_price, p.admin_fee, p.other_fee FROM master.price p
    WHERE p.is_active = p_status ORDER BY p.name
$$;

CREATE FUNCTION master.fn_price_create(p_id uuid, p_name text, p_is_active boolean, p_base_price numeric, p_admin_fee numeric,
                                       p_other_fee numeric, p_remark text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        INSERT INTO master.price (id, name, is_active, base_price, admin_fee, other_fee, remark, created_by, created_datetime)
        VALUES (COALESCE(p_id, gen_random_uuid()), p_name, p_is_active, p_base_price, p_admin_fee, p_other_fee, p_remark,
                p_current_user, now())
        RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_price_update(p_id uuid, p_name text, p_is_active boolean, p_base_price numeric, p_admin_fee numeric,
                                       p_other_fee numeric, p_remark text, p_current_user text)
RETURNS integer LANGUAGE sql AS $$
    WITH done AS (
        UPDATE master.price SET name = p_name, is_active = p_is_active, base_price = p_base_price, admin_fee = p_admin_fee,
            other_fee = p_other_fee, remark = p_remark, modified_by = p_current_user, modified_datetime = now()
        WHERE id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

CREATE FUNCTION master.fn_price_delete(p_id uuid) RETURNS integer LANGUAGE sql AS $$
    WITH done AS (DELETE FROM master.price WHERE id = p_id RETURNING 1)
    SELECT count(*)::integer FROM done
$$;

-- master: meter classes, meters, and STS modules with their key records.
CREATE TABLE master.meter_class (
    meter_class_id    serial PRIMARY KEY,
    meter_class_name  text NOT NULL,
    meter_class_unit  text,
    created_by        text,
    created_datetime  timestamptz,
    modified_by       text,
    modified_datetime timestamptz
);

CREATE TABLE master.meter (
    meter_id            serial PRIMARY KEY,
    meter_no            text NOT NULL UNIQUE,
    type                integer NOT NULL,
    meter_class_id      integer NOT NULL REFERENCES master.meter_class (meter_class_id),
    model               text,
    krn                 integer,
    mno                 text,
    mno_no_check        bigint,
    sgc                 text,
    used_sgc            text,
    used_voltage_ampere double precision,
    ti                  integer,
    status              integer NOT NULL,
    tag                 text,
    location            text,
    description         text,
    created_by          text,
    created_datetime    timestamptz,
    modified_by         text,
    modified_datetime   timestamptz
);

CREATE TABLE master.sts_modular (
    modular_id        serial PRIMARY KEY,
    modular_number    integer NOT NULL,
    modular_str       text,
    modular_port_name text,
    sgc               integer NOT NULL
);

CREATE TABLE master.sts_kmf (
    kmf_id     serial PRIMARY KEY,
    modular_id integer NOT NULL REFERENCES master.sts_modular (modular_id) ON DELETE CASCADE,
    kmf_str    text
);

CREATE FUNCTION master.fn_meter_class_get_all()
RETURNS TABLE (meter_class_id integer, meter_class_name text, meter_class_unit text) LANGUAGE sql STABLE AS $$
    SELECT c.meter_class_id, c.meter_class_name, c.meter_class_unit FROM master.meter_class c ORDER BY c.meter_class_id
$$;

CREATE FUNCTION master.fn_meter_class_get_by_id(p_id integer) RETURNS SETOF master.meter_class LANGUAGE sql STABLE AS $$
    SELECT * FROM master.meter_class WHERE meter_class_id = p_id
$$;

CREATE FUNCTION master.fn_meter_class_check_id_exists(p_id integer) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.meter_class WHERE meter_class_id = p_id)
$$;

CREATE FUNCTION master.fn_meter_get_by_no(p_meter_no text)
RETURNS TABLE (meter_id integer, type integer, meter_class_id integer, model text, krn integer, mno text, mno_no_check bigint,
               sgc text, used_sgc text, used_voltage_ampere double precision, ti integer, status integer, tag text,
               location text, description text, created_by text, created_datetime timestamptz, modified_by text,
               modified_datetime timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT m.meter_id, m.type, m.meter_class_id, m.model, m.krn, m.mno, m.mno_no_check, m.sgc, m.used_sgc,
           m.used_voltage_ampere, m.ti, m.status, m.tag, m.location, m.description, m.created_by, m.created_datetime,
           m.modified_by, m.modified_datetime
    FROM master.meter m WHERE m.meter_no = p_meter_no
$$;

-- One row per key record with the module's columns repeated; a module without records gives one
-- row whose kmf_id is NULL.
CREATE FUNCTION master.fn_sts_modular_get_by_sgc(p_sgc text)
RETURNS TABLE (modular_id integer, modular_number integer, modular_str text, modular_port_name text, kmf_id integer,
               kmf_str text)
LANGUAGE sql STABLE AS $$
    SELECT m.modular_id, m.modular_number, m.modular_str, m.modular_port_name, k.kmf_id, k.kmf_str
    FROM master.sts_modular m LEFT JOIN master.sts_kmf k ON k.modular_id = m.modular_id
    WHERE m.sgc::text = p_sgc
    ORDER BY m.modular_id, k.kmf_id
$$;

CREATE FUNCTION master.fn_sts_modular_check_by_sgc(p_sgc integer) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM master.sts_modular WHERE sgc = p_sgc)
$$;
