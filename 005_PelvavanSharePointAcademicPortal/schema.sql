-- The portal's database (PostgreSQL): the tasks AWASG carries out, the queue that
-- TaskDistributor() moves into them, and the jobs that record a running AWASG.
-- Tasks.StatusID: 0 pending, 1 done, 2 error, 3 ignored.
create table Tasks (
    TaskID serial primary key,
    SPExecutionLevel int not null,
    SiteCode varchar(50) not null,
    ParentSiteCode varchar(50),
    ActiveYear varchar(20),
    SPSiteTitle varchar(255),
    SPUser varchar(100),
    StatusID int not null default 0,
    ExecutionMessage text,
    ExecutionNote text
);

create table TaskQueue (
    QueueID serial primary key,
    SPExecutionLevel int not null,
    SiteCode varchar(50) not null,
    ParentSiteCode varchar(50),
    ActiveYear varchar(20),
    SPSiteTitle varchar(255),
    SPUser varchar(100)
);

create table Jobs (
    JobID serial primary key,
    JobName varchar(50) not null,
    IsRunning boolean not null default false
);

create function TaskDistributor() returns void language sql as $$
    insert into Tasks (SPExecutionLevel, SiteCode, ParentSiteCode, ActiveYear, SPSiteTitle, SPUser)
        select SPExecutionLevel, SiteCode, ParentSiteCode, ActiveYear, SPSiteTitle, SPUser from TaskQueue order by QueueID;
    delete from TaskQueue;
$$;
