/*
 * Loads an instance folder into arrays, checks a schedule returned by a model against it, and
 * gives tests a temporary working directory with example instances copied in. Tests build an
 * Instance from a folder and pass a model's X (machine, job, date) and completion times C to
 * Check, which asserts feasibility and the objective and returns each job's machine and date.
 * MachineLists turns X into per-machine job lists for the partial models. WorkingDirectory must be
 * disposed, normally by a using declaration, so that the previous current directory comes back and
 * the temporary one is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>One instance folder as 002 writes it, and the checks a returned schedule must pass.</summary>
    class Instance
    {
        public double DeltaS, V;
        public int Machines, Jobs, Dates;
        public double[] Size, Ready, Early, Tardy, P, Due, DelDates;

        public static string Example(int number)
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test binaries' folder until one holds example/Instances. If none
            // does, GetDirectoryName of the root returns null and Path.Combine throws
            // ArgumentNullException.
            while (!Directory.Exists(Path.Combine(dir, "example", "Instances")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "example", "Instances", "Ins" + number);
        }

        public Instance(string path)
        {
            // Blank lines are dropped before parsing, so a trailing empty line does not make
            // double.Parse throw.
            double[] Read(string name) => File.ReadAllLines(Path.Combine(path, name)).Where(l => l.Length > 0).Select(double.Parse).ToArray();
            double[] param = Read("param.txt");
            // param.txt is read by position: 0 is DeltaS, 2 the machine count, 3 the job count, 4
            // the date count and 5 the capacity V per date. Position 1 is not used here.
            DeltaS = param[0];
            Machines = (int)param[2];
            Jobs = (int)param[3];
            Dates = (int)param[4];
            V = param[5];
            Size = Read("jobsize.txt");
            Ready = Read("readytime.txt");
            Early = Read("earlypenalty.txt");
            Tardy = Read("tardypenalty.txt");
            P = Read("ProcessingTime.txt");
            Due = Read("DueDate.txt");
            DelDates = Read("DelDates.txt");
        }

        /// <summary>The job list of each machine, as 001 and 005 build them from a model's X.</summary>
        public List<int>[] MachineLists(double[,,] X)
        {
            List<int>[] jobs = new List<int>[Machines];
            for (int i = 0; i < Machines; i++)
            {
                jobs[i] = new List<int>();
                for (int j = 0; j < Jobs; j++)
                {
                    for (int k = 0; k < Dates; k++)
                    {
                        // Values above 0.5 count as 1, which absorbs solver round-off in binary
                        // variables. A job is added once per such date, and jobs are visited in
                        // index order, so each list comes out in ascending job order.
                        if (X[i, j, k] > 0.5)
                        {
                            jobs[i].Add(j);
                        }
                    }
                }
            }
            return jobs;
        }

        /// <summary>
        /// Asserts that X puts every job on one machine and date, that C keeps ready times,
        /// delivery dates, machine overlaps and the capacity of each date, and that the objective
        /// is the earliness and tardiness penalty of that schedule. Returns machine and date per job.
        /// </summary>
        public (int machine, int date)[] Check(double[,,] X, double[] C, double objective)
        {
            var place = new (int machine, int date)[Jobs];
            double penalty = 0;
            double[] load = new double[Dates];
            for (int j = 0; j < Jobs; j++)
            {
                var cells = (from i in Enumerable.Range(0, Machines) from k in Enumerable.Range(0, Dates) where X[i, j, k] > 0.5 select (i, k)).ToList();
                // Exactly one machine-date cell per job must be set; a job with none or with two
                // fails here.
                Assert.Single(cells);
                place[j] = cells[0];
                double date = DelDates[place[j].date];
                // The 1e-6 tolerances allow for solver round-off in C.
                Assert.True(C[j] >= Ready[j] + P[j] - 1e-6, "job " + j + " finishes before it can");
                Assert.True(C[j] <= date + 1e-6, "job " + j + " finishes after its delivery date");
                load[place[j].date] += Size[j];
                // A job waits from C[j] until its delivery date and is late by how far that date
                // passes its due date. With Early 1, Tardy 3, date 20, C 15 and Due 18 it adds 1*5
                // + 3*2 = 11.
                penalty += Early[j] * (date - C[j]) + Tardy[j] * Math.Max(0, date - Due[j]);
            }
            for (int j = 0; j < Jobs; j++)
            {
                for (int l = j + 1; l < Jobs; l++)
                {
                    if (place[j].machine == place[l].machine)
                    {
                        // A job starts at C minus P, so two jobs on one machine pass when either
                        // one ends by the other's start.
                        Assert.True(C[j] <= C[l] - P[l] + 1e-6 || C[l] <= C[j] - P[j] + 1e-6, "jobs " + j + " and " + l + " overlap");
                    }
                }
            }
            // Load is summed per date over all machines, so V caps each date's total size, not
            // each machine's.
            Assert.All(load, l => Assert.True(l <= V + 1e-6, "capacity exceeded"));
            // Precision 4 compares both values rounded to four decimal places.
            Assert.Equal(penalty, objective, 4);
            return place;
        }
    }

    /// <summary>Runs a test in a fresh working directory, as the programs read and write there.</summary>
    sealed class WorkingDirectory : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so previous holds the directory in
        /// force before SetCurrentDirectory below.
        /// </summary>
        readonly string previous = Directory.GetCurrentDirectory();
        public readonly string Path = Directory.CreateTempSubdirectory("scheduling").FullName;

        public WorkingDirectory(params int[] examples)
        {
            foreach (int number in examples)
            {
                // Each example's files are copied flat into Instances/InsN under the temporary
                // directory, the layout the Main tests rely on.
                string target = System.IO.Path.Combine(Path, "Instances", "Ins" + number);
                Directory.CreateDirectory(target);
                foreach (string file in Directory.GetFiles(Instance.Example(number)))
                {
                    File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)));
                }
            }
            Directory.SetCurrentDirectory(Path);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            // The delete is recursive, so it also removes any result and .lp files the programs
            // wrote during the test.
            Directory.Delete(Path, true);
        }
    }
}
