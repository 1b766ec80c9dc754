-- T-SQL built-ins and operators that the project's SQL uses, defined in PostgreSQL
-- for the SQL Server stand-in. Text columns are citext: compared case-insensitively,
-- as SQL Server's default collation does.
create extension if not exists citext;
create function isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
create function getdate() returns timestamp language sql volatile as 'select localtimestamp(3)';
create function year(timestamp) returns int language sql immutable as 'select extract(year from $1)::int';
create function month(timestamp) returns int language sql immutable as 'select extract(month from $1)::int';
create function day(timestamp) returns int language sql immutable as 'select extract(day from $1)::int';
create function len(text) returns int language sql immutable as 'select length(rtrim($1))';
create function charindex(text, text) returns int language sql immutable as 'select strpos(lower($2), lower($1))';
create function charindex(text, text, int) returns int language sql immutable as
  'select case when strpos(lower(substr($2, greatest($3, 1))), lower($1)) = 0 then 0 else strpos(lower(substr($2, greatest($3, 1))), lower($1)) + greatest($3, 1) - 1 end';
create function dateadd(text, numeric, timestamp) returns timestamp language sql immutable as
  'select $3 + $2 * (''1 '' || case $1 when ''dd'' then ''day'' when ''d'' then ''day'' when ''mm'' then ''month'' when ''m'' then ''month'' when ''yy'' then ''year'' when ''yyyy'' then ''year'' when ''hh'' then ''hour'' when ''mi'' then ''minute'' when ''n'' then ''minute'' when ''ss'' then ''second'' when ''s'' then ''second'' when ''wk'' then ''week'' when ''ww'' then ''week'' else $1 end)::interval';
create function datediff(text, timestamp, timestamp) returns int language sql immutable as
  'select case lower($1)
     when ''year'' then extract(year from $3)::int - extract(year from $2)::int
     when ''month'' then (extract(year from $3)::int - extract(year from $2)::int) * 12 + extract(month from $3)::int - extract(month from $2)::int
     when ''day'' then ($3::date - $2::date)
     when ''hour'' then floor(extract(epoch from date_trunc(''hour'', $3) - date_trunc(''hour'', $2)) / 3600)::int
     when ''minute'' then floor(extract(epoch from date_trunc(''minute'', $3) - date_trunc(''minute'', $2)) / 60)::int
     else floor(extract(epoch from date_trunc(''second'', $3) - date_trunc(''second'', $2)))::int end';
create function datepart(text, timestamp) returns int language sql immutable as
  'select case lower($1) when ''weekday'' then extract(dow from $2)::int + 1 when ''dw'' then extract(dow from $2)::int + 1 else date_part($1, $2)::int end'
  ;
create function stuff(text, int, int, text) returns text language sql immutable as 'select overlay($1 placing $4 from $2 for $3)';
create function tsql_concat(text, text) returns text language sql immutable as 'select $1 || $2';
create operator + (leftarg = text, rightarg = text, function = tsql_concat);
create function tsql_adddays(timestamp, numeric) returns timestamp language sql immutable as 'select $1 + $2 * interval ''1 day''';
create operator + (leftarg = timestamp, rightarg = numeric, function = tsql_adddays);
create function tsql_subdays(timestamp, numeric) returns timestamp language sql immutable as 'select $1 - $2 * interval ''1 day''';
create operator - (leftarg = timestamp, rightarg = numeric, function = tsql_subdays);
create function isnumeric(text) returns int language sql immutable as
  'select case when trim($1) ~ ''^[+-]?([0-9]+\.?[0-9]*|\.[0-9]+)$'' then 1 else 0 end';
-- ISNULL(int, '') gives the int type, '' as 0
create function isnull(integer, text) returns integer language sql immutable as
  'select coalesce($1, case when trim($2) = '''' then 0 else trim($2)::int end)';
-- REPLACE of a number works on its text
create function replace(numeric, text, text) returns text language sql immutable as 'select replace($1::text, $2, $3)';
-- ROUND keeps the scale of its decimal, as in T-SQL (public comes before pg_catalog, see below)
create function round(numeric, int) returns numeric language sql immutable as 'select pg_catalog.round(pg_catalog.round($1, $2), pg_catalog.scale($1))';
-- ISNULL(text, int) gives text; text compared with a number is taken as a number, as T-SQL converts it
create function isnull(text, integer) returns text language sql immutable as 'select coalesce($1, $2::text)';
create function isnull(text, text) returns text language sql immutable as 'select coalesce($1, $2)';
create function tsql_eq(text, numeric) returns boolean language sql immutable as 'select $1::numeric = $2';
create function tsql_ne(text, numeric) returns boolean language sql immutable as 'select $1::numeric <> $2';
create operator = (leftarg = text, rightarg = numeric, function = tsql_eq);
create operator <> (leftarg = text, rightarg = numeric, function = tsql_ne);
create function tsql_eq(numeric, text) returns boolean language sql immutable as 'select $1 = coalesce(nullif(trim($2), ''''), ''0'')::numeric';
create function tsql_ne(numeric, text) returns boolean language sql immutable as 'select $1 <> coalesce(nullif(trim($2), ''''), ''0'')::numeric';
create operator = (leftarg = numeric, rightarg = text, function = tsql_eq);
create operator <> (leftarg = numeric, rightarg = text, function = tsql_ne);
-- a date compared with '' meets 1900-01-01, as in T-SQL
create function tsql_eq(timestamp, text) returns boolean language sql immutable as 'select $1 = case when trim($2) = '''' then timestamp ''1900-01-01'' else $2::timestamp end';
create function tsql_ne(timestamp, text) returns boolean language sql immutable as 'select $1 <> case when trim($2) = '''' then timestamp ''1900-01-01'' else $2::timestamp end';
create operator = (leftarg = timestamp, rightarg = text, function = tsql_eq);
create operator <> (leftarg = timestamp, rightarg = text, function = tsql_ne);
-- bytes are joined with +
create function tsql_concat(bytea, bytea) returns bytea language sql immutable as 'select $1 || $2';
create operator + (leftarg = bytea, rightarg = bytea, function = tsql_concat);
-- text put into a datetime column is converted, as SQL Server does ('20261218', '2026-12-18 10:00')
create function tsql_text_timestamp(text) returns timestamp language sql immutable as 'select timestamp_in(textout($1), 0, -1)';
create cast (text as timestamp) with function tsql_text_timestamp(text) as assignment;
create function tsql_citext_timestamp(citext) returns timestamp language sql immutable as 'select timestamp_in(textout($1::text), 0, -1)';
create cast (citext as timestamp) with function tsql_citext_timestamp(citext) as assignment;
-- ISNULL(number or datetime, '') converts '' to the type of the first argument: 0, 1900-01-01
create function isnull(numeric, text) returns numeric language sql immutable as 'select coalesce($1, case when trim($2) = '''' then 0 else trim($2)::numeric end)';
create function isnull(timestamp, text) returns timestamp language sql immutable as
  'select coalesce($1, case when trim($2) = '''' then timestamp ''1900-01-01'' else $2::timestamp end)';
-- a datetime cast to text with no style reads as SQL Server's default: 'Dec 21 2026 12:00AM'
create function tsql_datetime_text(timestamp) returns varchar language sql immutable as
  'select to_char($1, ''Mon'') || '' '' || lpad(to_char($1, ''FMDD''), 2) || '' '' || to_char($1, ''YYYY'') || '' '' || lpad(to_char($1, ''FMHH12''), 2) || '':'' || to_char($1, ''MIAM'')';
create cast (timestamp as varchar) with function tsql_datetime_text(timestamp) as assignment;
create function tsql_datetime_longtext(timestamp) returns text language sql immutable as 'select tsql_datetime_text($1)::text';
create cast (timestamp as text) with function tsql_datetime_longtext(timestamp) as assignment;
-- text put into an int column is converted, as SQL Server does
create cast (text as integer) with inout as assignment;
create cast (citext as integer) with inout as assignment;
-- INFORMATION_SCHEMA.COLUMNS, its names compared without regard to case
create view tsql_columns as select table_catalog, table_schema, table_name::citext as table_name, column_name::citext as column_name,
  ordinal_position, data_type from information_schema.columns where table_schema = 'public';
