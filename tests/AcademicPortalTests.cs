/*
 * Runs the portal commands (AWASGAdvisor, AWASG, AWASGFixWeb) through the part's stsadm.exe in a
 * child process, then checks three things: what it prints, the PostgreSQL tables it reads and
 * writes, and the farm XML it edits. xUnit builds a new instance for each test, so every test gets
 * its own farm copy from the field initializer. The constructor then empties the task and job
 * tables, so each test starts from the same rows. Config variations come from WithConfig, which
 * copies the whole output folder and rewrites the copy's stsadm.exe.config, so the shared build
 * stays untouched. Web, Members and ListViewParts reload the farm file after a run and flatten
 * what the command wrote into strings that the assertions compare.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Npgsql;
using Xunit;

namespace Tests
{
    /// <summary>Part 005's commands through stsadm, against the portal's database and a copy of the sample farm.</summary>
    public class AcademicPortalTests
    {
        /// <summary>
        /// The part's source folder, read here only for its web.config.
        /// </summary>
        static readonly string Folder = Path.Combine(Parts.Root, "005_PelvavanSharePointAcademicPortal");
        /// <summary>
        /// The built command under test; WithConfig copies every file next to it.
        /// </summary>
        static readonly string Stsadm = Parts.Output("005_PelvavanSharePointAcademicPortal") + "/stsadm.exe";
        /// <summary>
        /// Single throws if web.config has no add element named SOLRATOPortal, or more than one,
        /// and that failure stops every test in the class.
        /// </summary>
        static readonly string ConnectionString = XDocument.Load(Path.Combine(Folder, "web.config")).Descendants("add")
            .Single(a => (string)a.Attribute("name") == "SOLRATOPortal").Attribute("connectionString").Value;
        readonly string _farm = Parts.CopyFarm();

        public AcademicPortalTests()
        {
            // RESTART IDENTITY makes TaskID count from 1 again, so ordering by TaskID matches the
            // order a test inserted its rows in.
            Sql("truncate Tasks, TaskQueue, Jobs restart identity");
        }

        static object Sql(string sql, params object[] values)
        {
            // Each call opens and closes its own connection, so nothing is held between a test's
            // setup and the stsadm process it starts.
            using (var conn = new NpgsqlConnection(ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                // Values bind to @p0, @p1 and so on by position; a null becomes DBNull.Value,
                // which is SQL NULL.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                conn.Open();
                // Returns the first column of the first row, or null for a statement without rows.
                // count(*) comes back as a long, which is why the queue test compares with 0L.
                return cmd.ExecuteScalar();
            }
        }

        static void AddTask(string table, int level, string siteCode, string parentSiteCode = null, string user = null)
        {
            // Only the table name is concatenated, because a table cannot be a parameter.
            // ActiveYear is fixed, and the title is built from the code: SCH02 gives "Site SCH02".
            Sql("insert into " + table + " (SPExecutionLevel, SiteCode, ParentSiteCode, ActiveYear, SPSiteTitle, SPUser) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                level, siteCode, parentSiteCode, "2026", "Site " + siteCode, user);
        }

        /// <summary>A copy of the command's output folder whose web.config (stsadm.exe.config) is edited.</summary>
        static string WithConfig(Func<string, string> edit)
        {
            // A fresh GUID-named temp folder per call, so two edited configs in one test don't
            // overwrite each other. Only top-level files are copied.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Stsadm)))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            string config = Path.Combine(dir, "stsadm.exe.config");
            // The edit is plain text replacement; if its search text is absent the config stays
            // unchanged and only the later assertions fail.
            File.WriteAllText(config, edit(File.ReadAllText(config)));
            // Running this copied exe makes it read the edited stsadm.exe.config beside it.
            return Path.Combine(dir, "stsadm.exe");
        }

        XElement Web(string url)
        {
            // Reloads the file on every call so it shows what the last run saved; Single fails on
            // a missing or duplicated url.
            return XDocument.Load(_farm).Descendants("web").Single(w => (string)w.Attribute("url") == url);
        }

        static string[] Members(XElement web)
        {
            // One "type:login" entry per user, group by group in document order, e.g. a user in
            // the Owners group becomes "Owners:AW\login".
            return web.Elements("group").SelectMany(g => g.Elements("user").Select(u => g.Attribute("type").Value + ":" + u.Attribute("login").Value)).ToArray();
        }

        static string[] ListViewParts(XElement web)
        {
            // Flattens each web part to title|list|view|zone|index, the format of the expected
            // strings in the FixWeb tests.
            return web.Elements("webPart").Select(p => string.Join("|", p.Attribute("title").Value, p.Attribute("list").Value,
                p.Attribute("view").Value, p.Attribute("zone").Value, p.Attribute("index").Value)).ToArray();
        }

        [Fact]
        public void AdvisorFindsTheSampleFarmReady()
        {
            // With the unedited config, the advisor's output ends with zero errors and zero
            // warnings.
            Assert.EndsWith("\n\n Total Number Of Errors:0\n\n Total Number Of Warnings:0\n",
                Parts.Run(Stsadm, _farm, "-o", "AWASGAdvisor", "-url", "http://awportal"));
        }

        [Fact]
        public void AdvisorCountsAMissingTemplateAndALargeFetchSizeAndReportsAStoppedDatabase()
        {
            // Each replacement causes one finding: the missing Forum template counts as the one
            // error, and the fetch size of 101 as the one warning.
            string stsadm = WithConfig(c => c.Replace("value=\"Wiki\"", "value=\"Forum\"").Replace("value=\"100\"", "value=\"101\""));
            string output = Parts.Run(stsadm, _farm, "-o", "AWASGAdvisor", "-url", "http://awportal");
            Assert.Contains("Error:Forum was not found.", output);
            Assert.EndsWith("\n\n Total Number Of Errors:1\n\n Total Number Of Warnings:1\n", output);

            // Pointing the connection at port 1 makes opening it fail; that is reported as an
            // unhandled error instead of a count.
            stsadm = WithConfig(c => c.Replace("Host=localhost", "Host=localhost;Port=1"));
            output = Parts.Run(stsadm, _farm, "-o", "AWASGAdvisor", "-url", "http://awportal");
            Assert.Contains("Connecting to database...Unhandled error occured: ", output);
        }

        [Fact]
        public void AWASGCreatesSchoolAndClassAddsUsersAndWritesEveryTaskBack()
        {
            AddTask("Tasks", 1, "SCH02");
            AddTask("Tasks", 2, "SCH02", null, "vera");
            AddTask("Tasks", 3, "SCH02", null, "mike");
            AddTask("Tasks", 4, "SCH02", null, "olga");
            AddTask("Tasks", 5, "CLASS201", "SCH02");
            AddTask("Tasks", 6, "CLASS201", "SCH02", "sam");
            AddTask("Tasks", 7, "CLASS201", "SCH02", "tina");
            AddTask("Tasks", 8, "CLASS201", "SCH02", "tom");
            AddTask("Tasks", 2, "SCH99", null, "nobody");
            AddTask("Tasks", 9, "SCH02", null, "ignored");
            AddTask("Tasks", 3, "SCH02", null, "unlisted");
            // A fetch size of 4 writes the ten fetched tasks back in three batches.
            string stsadm = WithConfig(c => c.Replace("value=\"100\"", "value=\"4\""));

            // Level 3 is left out of the list, so the level-3 rows are never run.
            string output = Parts.Run(stsadm, _farm, "-o", "AWASG", "-url", "http://awportal", "-spexecutionlevel", "1,2,4,5,6,7,8,9");

            Assert.Contains("School site http://awportal/SCH02 was successfully created.", output);
            Assert.Contains("Class owner tom was transferred to http://awportal/SCH02/CLASS201", output);
            // Read by TaskID: rows 1, 2 and 4–8 succeed (1); rows 3 and 11 are level 3 and stay 0;
            // row 9 fails (2); and row 10, level 9, ends as 3.
            Assert.Equal("1,1,0,1,1,1,1,1,2,3,0", Sql("select string_agg(StatusID::text, ',' order by TaskID) from Tasks"));
            // Only the SCH99 row fails, because no such web exists under the root.
            Assert.Equal("There is no web named \"SCH99\" under http://awportal.", Sql("select ExecutionMessage from Tasks where StatusID = 2"));
            XElement school = Web("http://awportal/SCH02"), schoolClass = Web("http://awportal/SCH02/CLASS201");
            Assert.Equal("School", school.Elements("property").Single(p => (string)p.Attribute("key") == "AWSiteType").Attribute("value").Value);
            Assert.Equal("Class", schoolClass.Elements("property").Single(p => (string)p.Attribute("key") == "AWSiteType").Attribute("value").Value);
            // The level-3 user of SCH02 is missing because that level was not requested.
            Assert.Equal(new[] { "Visitors:AW\\vera", "Owners:AW\\olga" }, Members(school));
            // Levels 6, 7 and 8 put their users into the class's Visitors, Members and Owners
            // groups.
            Assert.Equal(new[] { "Visitors:AW\\sam", "Members:AW\\tina", "Owners:AW\\tom" }, Members(schoolClass));
            Assert.Equal(3, ListViewParts(schoolClass).Length);
        }

        [Fact]
        public void AWASGWithNoPendingTaskDistributesTheQueue()
        {
            // The task is placed only in TaskQueue, so Tasks has nothing pending.
            AddTask("TaskQueue", 1, "SCH03");

            string output = Parts.Run(Stsadm, _farm, "-o", "AWASG", "-url", "http://awportal", "-spexecutionlevel", "1");

            Assert.Contains("Total Number of tasks in this operation:0", output);
            // The queued row was moved into Tasks with status 0, and the queue left empty.
            Assert.Equal("SCH03:0", Sql("select string_agg(SiteCode || ':' || StatusID, ',') from Tasks"));
            Assert.Equal(0L, Sql("select count(*) from TaskQueue"));
        }

        [Fact]
        public void AWASGRefusesARunningJobAndMissingParameters()
        {
            AddTask("Tasks", 1, "SCH02");
            // A Jobs row flagged as running under the command's name makes the command refuse to
            // start.
            Sql("insert into Jobs (JobName, IsRunning) values (@p0, true)", "AWASG");

            Assert.Equal("There is already one AWASG job running.You cannot have two processes at the same time\n",
                Parts.Run(Stsadm, _farm, "-o", "AWASG", "-url", "http://awportal", "-spexecutionlevel", "1"));
            // The refusal touched no task: the row is still at status 0.
            Assert.Equal(0, Sql("select StatusID from Tasks"));
            // Without -spexecutionlevel the command reports its parameters as missing.
            Assert.EndsWith("Required parameters not supplied or invalid.\n", Parts.Run(Stsadm, _farm, "-o", "AWASG", "-url", "http://awportal"));
        }

        [Fact]
        public void FixWebRebindsTheListViewPartsOfAClassWebToItsOwnLists()
        {
            // Level 0 limits the fix to the web named by -url.
            string output = Parts.Run(Stsadm, _farm, "-o", "AWASGFixWeb", "-url", "http://awportal/SCH01/CLASS101", "-level", "0");

            Assert.EndsWith("\n\n Total Number Of Errors:0\n", output);
            // Each part now names a list and view of CLASS101 itself, kept in its original zone
            // and index.
            Assert.Equal(new[]
            {
                "Marks and Comments|{A0000000-0000-0000-0000-000000003201}|{A0000000-0000-0000-0000-000000003202}|Middle|0",
                "Student Submissions|{A0000000-0000-0000-0000-000000003211}|{A0000000-0000-0000-0000-000000003213}|Middle|1",
                "Class Discussions|{A0000000-0000-0000-0000-000000003221}|{A0000000-0000-0000-0000-000000003223}|Right|1",
            }, ListViewParts(Web("http://awportal/SCH01/CLASS101")));
        }

        [Fact]
        public void FixWebOfASchoolTakesOnlyItsClassWebsDownToTheLevel()
        {
            XElement class101 = Web("http://awportal/SCH01/CLASS101");
            // A deep copy, so the new sub-web starts with CLASS101's unfixed parts. It gets a
            // fresh id, and a new url so Web's Single can find it.
            XElement section = new XElement(class101);
            section.SetAttributeValue("id", Guid.NewGuid());
            section.SetAttributeValue("url", "http://awportal/SCH01/CLASS101/SECTION1");
            class101.Add(section);
            // Saves the whole edited document over the farm file for the command to read.
            class101.Document.Save(_farm);

            string output = Parts.Run(Stsadm, _farm, "-o", "AWASGFixWeb", "-url", "http://awportal/SCH01", "-level", "1");

            Assert.EndsWith("\n\n Total Number Of Errors:0\n", output);
            // Level 1 reaches the school's class webs, so CLASS101's last part moves from Left|2
            // to Right|1.
            Assert.EndsWith("|Right|1", ListViewParts(Web("http://awportal/SCH01/CLASS101")).Last());
            // The nested SECTION1 lies one level deeper, so it keeps the Left|2 copied from
            // CLASS101.
            Assert.EndsWith("|Left|2", ListViewParts(Web("http://awportal/SCH01/CLASS101/SECTION1")).Last());

            Parts.Run(Stsadm, _farm, "-o", "AWASGFixWeb", "-url", "http://awportal/SCH01", "-level", "2");
            // Level 2 reaches SECTION1 as well.
            Assert.EndsWith("|Right|1", ListViewParts(Web("http://awportal/SCH01/CLASS101/SECTION1")).Last());
        }

        [Fact]
        public void FixWebRefusesAWebWithoutTheListsAndANonNumericLevel()
        {
            // LIBRARY lacks the class lists, so the run stops at the first list it looks up.
            Assert.Contains("Unhandled error occured: List \"Marks and Comments\" does not exist",
                Parts.Run(Stsadm, _farm, "-o", "AWASGFixWeb", "-url", "http://awportal/SCH01/LIBRARY", "-level", "0"));
            // A level that is not a number counts as invalid parameters.
            Assert.EndsWith("Required parameters not supplied or invalid.\n",
                Parts.Run(Stsadm, _farm, "-o", "AWASGFixWeb", "-url", "http://awportal/SCH01/CLASS101", "-level", "one"));
        }
    }
}
