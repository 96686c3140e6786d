-- The tables of the user store. Run on first use of a database: creates what is missing.
CREATE TABLE IF NOT EXISTS users (
    user_id uuid PRIMARY KEY,
    user_name text NOT NULL,
    lowered_user_name text NOT NULL CONSTRAINT users_lowered_user_name_key UNIQUE,
    email text,
    lowered_email text CONSTRAINT users_lowered_email_key UNIQUE,
    password_hash text NOT NULL,
    password_salt text NOT NULL,
    last_activity_date timestamp NOT NULL
);

CREATE TABLE IF NOT EXISTS roles (
    role_id serial PRIMARY KEY,
    role_name text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS groups (
    group_id serial PRIMARY KEY,
    group_name text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS user_roles (
    user_id uuid NOT NULL REFERENCES users ON DELETE CASCADE,
    role_id integer NOT NULL REFERENCES roles ON DELETE CASCADE,
    PRIMARY KEY (user_id, role_id)
);

CREATE TABLE IF NOT EXISTS user_groups (
    user_id uuid NOT NULL REFERENCES users ON DELETE CASCADE,
    group_id integer NOT NULL REFERENCES groups ON DELETE CASCADE,
    PRIMARY KEY (user_id, group_id)
);

-- A right belongs to one role or one group.
CREATE TABLE IF NOT EXISTS rights (
    right_id serial PRIMARY KEY,
    role_id integer REFERENCES roles ON DELETE CASCADE,
    group_id integer REFERENCES groups ON DELETE CASCADE,
    object_type text NOT NULL,
    object_id text
);

CREATE TABLE IF NOT EXISTS right_details (
    right_id integer NOT NULL REFERENCES rights ON DELETE CASCADE,
    operation text NOT NULL,
    object_scope text,
    operation_string text
);

-- The owner is a user id in Normal mode and a lowered user name in ActiveDirectory mode.
CREATE TABLE IF NOT EXISTS profiles (
    owner text NOT NULL,
    profile_key text NOT NULL,
    profile_value text,
    PRIMARY KEY (owner, profile_key)
);

INSERT INTO roles (role_name) VALUES ('FormOnlyAuthentication'), ('TORBETOR Administrator') ON CONFLICT DO NOTHING;
