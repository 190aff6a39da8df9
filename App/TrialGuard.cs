/*
 * Tracks a trial period through a TrialRecord saved under a file name from EncodedStringTable and
 * tied to ProductInfo.ProductAssembly. Each public method builds and configures its own record.
 * When no saved record loads, InitializeRecord creates, activates and saves a new one. GetStatus
 * classifies a loaded record in two ways: by its days remaining, and by comparing its start date
 * plus 365 days with the executing assembly's link time, which is read from the PE header.
 * GetStatusMessage and GetDaysRemaining build on GetStatus.
 */
using System;
using System.Reflection;

namespace App
{
    public static class TrialGuard
    {
        public static TrialGuard.TrialStatus LastStatus;
        /// <summary>
        /// Creates the record with a key from the string table, then activates and saves it. The
        /// result of Activate is not checked, so Save runs either way.
        /// </summary>
        public static void InitializeRecord()
        {
            string fileName = EncodedStringTable.ReadString(9225);
            TrialRecord record = new TrialRecord
            {
                FileName = fileName,
                OwnerAssembly = ProductInfo.ProductAssembly
            };
            record.Key = EncodedStringTable.ReadString(9595);

            bool activated = record.Activate();
            record.Save();
        }

        public enum ValidationResult : int
        {
            Expired = 0,
            Invalid = 1,
            Valid = 2,
        }

        public enum TrialStatus : int
        {
            Expiring = 0,
            Expired = 1,
            Active = 2,
        }

        /// <summary>
        /// Checks a record built from the caller's key. For a Valid record, it returns Expired if
        /// the start date plus 365 days is later than the build date, after activating and saving
        /// the record again. Otherwise it returns Valid.
        /// </summary>
        public static TrialGuard.ValidationResult Validate(string key, out System.DateTime startDate, out System.DateTime buildDate)
        {
            string fileName = EncodedStringTable.ReadString(9225);
            TrialRecord record = new TrialRecord();
            record.FileName = fileName;
            record.OwnerAssembly = ProductInfo.ProductAssembly;
            record.Key = key;

            if (record.Status == TrialRecordStatus.Valid)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var trialPeriod = new System.TimeSpan(365, 0, 0, 0);
                buildDate = GetBuildDate(assembly);
                startDate = record.StartDate;
                if (record.StartDate + trialPeriod > buildDate)
                {
                    bool activated = record.Activate();
                    record.Save();

                    return TrialGuard.ValidationResult.Expired;
                }
                return TrialGuard.ValidationResult.Valid;
            }
            // Out parameters must be assigned on every path, and MinValue marks that no dates were
            // read.
            buildDate = System.DateTime.MinValue;
            startDate = System.DateTime.MinValue;
            return TrialGuard.ValidationResult.Invalid;
        }

        public static string GetStatusMessage()
        {
            string fileName = EncodedStringTable.ReadString(9225);
            TrialRecord record = new TrialRecord();
            record.FileName = fileName;
            record.OwnerAssembly = ProductInfo.ProductAssembly;
            // With no saved record, a new one is created and a fixed message is returned without
            // checking the status.
            if (!record.Load())
            {
                InitializeRecord();

                return
                EncodedStringTable.ReadString(9981);
            }
            switch (GetStatus())
            {
                case TrialGuard.TrialStatus.Expiring:
                    // GetStatus and GetDaysRemaining each load their own record again. With 12
                    // days left, the message is the prefix, then "12", then the suffix.
                    return EncodedStringTable.ReadString(9992) + GetDaysRemaining() + EncodedStringTable.ReadString(10017);
                case TrialGuard.TrialStatus.Expired:
                    return EncodedStringTable.ReadString(10038);
                case TrialGuard.TrialStatus.Active:
                    return record.Message;
                default:
                    return record.Message;
            }
        }

        /// <summary>
        /// If no record loads, one is created and loaded again. The second Load's result is not
        /// checked before DaysRemaining is read.
        /// </summary>
        public static int GetDaysRemaining()
        {
            string fileName = EncodedStringTable.ReadString(9225);
            TrialRecord record = new TrialRecord
            {
                FileName = fileName,
                OwnerAssembly = ProductInfo.ProductAssembly
            };

            if (!record.Load())
            {
                InitializeRecord();
                record.Load();
            }
            return record.DaysRemaining;
        }
        public static TrialGuard.TrialStatus GetStatus()
        {
            string fileName = EncodedStringTable.ReadString(9225);
            TrialRecord record = new TrialRecord();
            record.FileName = fileName;
            record.OwnerAssembly = ProductInfo.ProductAssembly;
            // A missing record counts as Expiring once it has been created.
            if (!record.Load())
            {
                InitializeRecord();

                return TrialGuard.TrialStatus.Expiring;
            }
            if (record.Status == TrialRecordStatus.Valid)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var trialPeriod = new System.TimeSpan(365, 0, 0, 0);
                DateTime buildDate = GetBuildDate(assembly);
                DateTime startDate = record.StartDate;
                // This check runs before the date comparison. For example, 10 days left gives
                // Expiring, while 0 days falls through to the build-date test.
                if (record.DaysRemaining < 30 && record.DaysRemaining > 0)
                {
                    record.Save();
                    return TrialGuard.TrialStatus.Expiring;
                }
                if (record.StartDate + trialPeriod < buildDate)
                {
                    record.Save();

                    return TrialGuard.TrialStatus.Expired;
                }
                else
                {
                    record.Save();

                    return TrialGuard.TrialStatus.Active;
                }
            }
            else
            {
                // Every path that loaded a record saves it before returning, including the one for
                // an invalid record.
                record.Save();

                return TrialGuard.TrialStatus.Expired;
            }
        }
        /// <summary>
        /// Reads the first 2048 bytes of the assembly file. Offset 60 holds the PE header offset,
        /// and the 32-bit value 8 bytes past it is the link timestamp in seconds since 1970 UTC.
        /// For example, 86400 gives 2 January 1970 00:00 UTC. A header that lies beyond the buffer
        /// makes BitConverter throw.
        /// </summary>
        private static System.DateTime GetBuildDate(System.Reflection.Assembly assembly)
        {
            TimeZoneInfo timeZone = null;
            string location = assembly.Location;
            var buffer = new byte[2048];
            using (var stream = new System.IO.FileStream(location, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                int bytesRead = stream.Read(buffer, 0, 2048);
            }
            int headerOffset = System.BitConverter.ToInt32(buffer, 60);
            int secondsSinceEpoch = System.BitConverter.ToInt32(buffer, headerOffset + 8);
            var epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            DateTime linkTimeUtc = epoch.AddSeconds(secondsSinceEpoch);
            // timeZone is null here, so the local zone is always used.
            var targetZone = timeZone ?? System.TimeZoneInfo.Local;

            return System.TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, targetZone);
        }
    }
}
