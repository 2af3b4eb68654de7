-- Calendar database the add-in syncs with (WebCalendar-style tables).
-- Dates are int yyyymmdd and times int hhmmss (-1: all day).

create table webcal_user (
  cal_login varchar primary key,
  cal_passwd varchar,
  cal_lastname varchar,
  cal_firstname varchar,
  cal_is_admin char(1),
  cal_email varchar
);

-- cal_type 'E' single or 'M' repeating; cal_access 'P' public or 'R' private.
create table webcal_entry (
  cal_id serial primary key,
  cal_group_id int,
  cal_ext_for_id int,
  cal_create_by varchar,
  cal_date int,
  cal_time int,
  cal_mod_date int,
  cal_mod_time int,
  cal_duration int,
  cal_priority int,
  cal_type char(1),
  cal_access char(1),
  cal_name varchar,
  cal_description text
);

-- cal_status 'O' organiser, 'A', 'W' or 'R'; cal_id_outlook the linked Outlook EntryID.
create table webcal_entry_user (
  cal_id int,
  cal_login varchar,
  cal_status char(1),
  cal_category int,
  cal_id_outlook varchar
);

-- cal_type daily, weekly, monthlyByDate, monthlyByDay or yearly; cal_end null or 0 for no end;
-- cal_days 'y'/'n' from Sunday.
create table webcal_entry_repeats (
  cal_id int,
  cal_type varchar,
  cal_end int,
  cal_frequency int,
  cal_days char(7)
);

-- Dates on which a series does not occur.
create table webcal_entry_repeats_not (
  cal_id int,
  cal_date int
);

-- 'Reminder' rows hold the minutes before start in cal_data, 'Location' rows the location.
create table webcal_site_extras (
  cal_id int,
  cal_name varchar,
  cal_type int,
  cal_date int,
  cal_remind int,
  cal_data text
);

create table webcal_categories (
  cat_id serial,
  cat_owner varchar,
  cat_name varchar
);

-- cal_permission WALL, WOWN or READ: what the assistant may do in the boss's calendar.
create table webcal_asst (
  cal_boss varchar,
  cal_assistant varchar,
  cal_permission char(4)
);

-- Each login's last sync.
create table webcal_sincro (
  cal_login varchar primary key,
  cal_date int,
  cal_time int
);
