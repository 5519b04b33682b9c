-- Placeholder: the first schema script; the tables come with the local database schema.
SELECT 1;
