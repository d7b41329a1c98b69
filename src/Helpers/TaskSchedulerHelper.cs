/*
 * Starts a Quartz scheduler and registers four recurring sync jobs, for users, products,
 * transactions and vouchers. Each job has its own interval in minutes, read from config. Quartz's
 * internal logging is routed to the console through a nested provider that prints info-level and
 * higher messages with a timestamp.
 */
using SelraNor.Data;
using Quartz;
using Quartz.Impl;
using Quartz.Logging;
using System;
using System.Threading.Tasks;

namespace SelraNor.Helpers
{
    public class TaskSchedulerHelper
    {
        public async Task Execute()
        {
            // The provider is set before the scheduler is created, so Quartz's own log output goes
            // through it.
            LogProvider.SetCurrentLogProvider(new ConsoleLogProvider());

            var factory = new StdSchedulerFactory();
            var scheduler = await factory.GetScheduler();
            // Because the scheduler is already running and each trigger uses StartNow, every job
            // fires as soon as it is scheduled and then repeats at its configured interval.
            await scheduler.Start();

            int userInterval = Config.GetInt("API", "SyncUserInterval");
            // All jobs and triggers share one group, and their distinct names keep the four
            // registrations apart within it.
            var userJob = JobBuilder.Create<SyncUserToServer>()
                .WithIdentity("jobSyncUserToServer", "groupSyncDataToServer")
                .Build();
            var userTrigger = TriggerBuilder.Create()
                .WithIdentity("triggerSyncUserToServer", "groupSyncDataToServer")
                .StartNow()
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(userInterval).RepeatForever())
                .Build();
            await scheduler.ScheduleJob(userJob, userTrigger);

            int productInterval = Config.GetInt("API", "SyncProductInterval");
            var productJob = JobBuilder.Create<SyncProductToServer>()
                .WithIdentity("jobSyncProductToServer", "groupSyncDataToServer")
                .Build();
            var productTrigger = TriggerBuilder.Create()
                .WithIdentity("triggerSyncProductToServer", "groupSyncDataToServer")
                .StartNow()
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(productInterval).RepeatForever())
                .Build();
            await scheduler.ScheduleJob(productJob, productTrigger);

            int transactionInterval = Config.GetInt("API", "SyncTransactionInterval");
            var transactionJob = JobBuilder.Create<SyncTransactionToServer>()
                .WithIdentity("jobSyncTransactionToServer", "groupSyncDataToServer")
                .Build();
            var transactionTrigger = TriggerBuilder.Create()
                .WithIdentity("triggerSyncTransactionToServer", "groupSyncDataToServer")
                .StartNow()
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(transactionInterval).RepeatForever())
                .Build();
            await scheduler.ScheduleJob(transactionJob, transactionTrigger);

            int voucherInterval = Config.GetInt("API", "SyncVoucherInterval");
            var voucherJob = JobBuilder.Create<SyncVoucherToServer>()
                .WithIdentity("jobSyncVoucherToServer", "groupSyncDataToServer")
                .Build();
            var voucherTrigger = TriggerBuilder.Create()
                .WithIdentity("triggerSyncVoucherToServer", "groupSyncDataToServer")
                .StartNow()
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(voucherInterval).RepeatForever())
                .Build();
            await scheduler.ScheduleJob(voucherJob, voucherTrigger);
        }

        private class ConsoleLogProvider : ILogProvider
        {
            public Logger GetLogger(string name)
            {
                return (level, func, exception, parameters) =>
                {
                    // Below Info, or with a null message function, nothing is printed. True is
                    // returned in every case.
                    if (level >= LogLevel.Info && func != null)
                    {
                        // The message text is used as a format string with parameters as its
                        // arguments, prefixed by the local time and level, e.g. "[3:15:02 PM]
                        // [Info] ...".
                        Console.WriteLine("[" + DateTime2.Now.ToLongTimeString() + "] [" + level + "] " + func(), parameters);
                    }

                    return true;
                };
            }
            /// <summary>
            /// Nested and mapped contexts are not supported, and returning null gives Quartz no
            /// scope to dispose.
            /// </summary>
            public IDisposable OpenNestedContext(string message)
            {
                return null;
            }
            public IDisposable OpenMappedContext(string key, string value)
            {
                return null;
            }
            public IDisposable OpenMappedContext(string key, object value, bool destructure = false)
            {
                return null;
            }
        }
    }
}
