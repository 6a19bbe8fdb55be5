/*
 * Stores scheduler triggers in a local database file through a UnitOfWork, with EventName as the
 * key for each row. Every public method that gets past its input check opens a transaction, works
 * through the PrimaryTrigger repository and commits. On an exception it logs, rolls back and
 * returns false, or null for the read. SetScheduleTriggerCriteria inserts or updates by event
 * name. The event rules read the full list and call UpdateLastTriggerTime for each event they
 * fire. UpdateNextTriggerTime writes back an object the caller has already changed. The UnitOfWork
 * is static, so all instances share it.
 */
using Torritix.DordeTor.Client.DataStore;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.Rules.PrimaryTriggerRule.PeriodicTrigger;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.DataStore
{
    /// <summary>
    /// Scheduler DB access
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class SchedulerDataAccess : ISchedulerDataAccess
    {
        /// <summary>
        /// UnitOfWork getter setter
        /// </summary>
        private static UnitOfWork<SchedulerDataAccess> UnitOfWork { get; set; }

        /// <summary>
        /// ILogger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SchedulerDataAccess));

        /// <summary>
        /// name of the database
        /// </summary>
        private readonly string dbFilePath = "SchedulerDataStore.db";

        /// <summary>
        /// Each construction replaces the static UnitOfWork that all instances share with a new one
        /// on the same file name. Existing instances then run their calls on the UnitOfWork that
        /// was created last.
        /// </summary>
        public SchedulerDataAccess()
        {
            UnitOfWork = new UnitOfWork<SchedulerDataAccess>(dbFilePath, false);
        }

        /// <summary>
        /// To Get the Schedule Trigger Criteria
        /// </summary>
        /// <returns>PrimaryTrigger list</returns>
        public IEnumerable<PrimaryTrigger> GetScheduleTriggerCriteria()
        {
            // Stays null if anything throws before the assignment, or if Read returns null.
            // Callers can therefore get null instead of an empty sequence.
            List<PrimaryTrigger> DBTriggers = null;
            try
            {
                Logger.Debug("Get ScheduleTriggerCriteria");
                UnitOfWork.BeginTransaction();
                // ToList reads the rows before CommitTransaction, so the returned list is filled
                // while the transaction is still open.
                DBTriggers = UnitOfWork.Repository<PrimaryTrigger>().Read()?.ToList();
                UnitOfWork.CommitTransaction();
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured in GetScheduleTriggerCriteria: {ex.Message}");
                // If only the commit failed, DBTriggers already holds the list read above, and
                // that list is still returned after the rollback.
                UnitOfWork.RollbackTransaction();
            }
            return DBTriggers;
        }

        /// <summary>
        /// To Store the Schedule Trigger Criteria
        /// </summary>
        /// <param name="registerRequest">Scheduler registration request form the client</param>
        /// <param name="eventName">Unique generated event name</param>
        /// <param name="expiryHours">0: triggers once, specific hours: max hours to trigger only once</param>
        /// <returns>True/False</returns>
        public bool SetScheduleTriggerCriteria(SchedulerConfiguration registerRequest, string eventName, decimal expiryHours)
        {
            bool success = false;
            try
            {
                Logger.Debug("Set ScheduleTriggerCriteria");

                // This check returns before BeginTransaction, so this path has nothing to roll
                // back.
                if (registerRequest == null || string.IsNullOrEmpty(eventName))
                    return false;

                UnitOfWork.BeginTransaction();

                // A row with the same EventName means re-registration: the stored row is changed
                // in place and no second row is created.
                PrimaryTrigger primaryTrigger = UnitOfWork.Repository<PrimaryTrigger>().Read()?.FirstOrDefault(x => x.EventName == eventName);

                if (primaryTrigger != null)
                {
                    primaryTrigger.PrimaryTriggercondition = registerRequest.PrimaryTriggerCondition.ToString();
                    // If the request has no secondary condition list, the stored secondary
                    // triggers stay as they are. If it has one, even an empty one, the stored list
                    // is cleared and rebuilt from it.
                    if (registerRequest.SecondaryTriggerConditions != null)
                    {
                        if (primaryTrigger.SecondaryTrigger != null)
                            primaryTrigger.SecondaryTrigger.Clear();
                        foreach (var ele in registerRequest.SecondaryTriggerConditions)
                        {
                            // The collection is created only when the first element arrives, so an
                            // empty request list leaves a null collection null.
                            if (primaryTrigger.SecondaryTrigger == null)
                                primaryTrigger.SecondaryTrigger = [];
                            // Each child gets a back-reference to its parent, which
                            // SecondaryTriggerMap maps as a reference. Every child copies the same
                            // request-level DiskSpace value.
                            primaryTrigger.SecondaryTrigger.Add(new SecondaryTrigger() { SecondaryTriggercondition = ele.ToString(), PrimaryTrigger = primaryTrigger, DiskSpace = registerRequest.DiskSpace, });
                        }
                    }
                    primaryTrigger.TimeIntervalInMinutes = registerRequest.TimeIntervalInMinutes;
                    primaryTrigger.TimeOfTheDay = registerRequest.TimeOfTheDay.ToUnixTimeStamp();
                    primaryTrigger.EventSource = registerRequest.EventSource;
                    primaryTrigger.EventId = registerRequest.EventId;
                    primaryTrigger.ExpiryHours = expiryHours;
                    primaryTrigger.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
                    primaryTrigger.LowerRandomNumberInDay = registerRequest.LowerRandomNumberInDay;
                    primaryTrigger.UpperRandomNumberInDay = registerRequest.UpperRandomNumberInDay;
                    // The condition and the day of week are stored as enum text from ToString. The
                    // event rules find their triggers by comparing against that same enum text.
                    primaryTrigger.DayOfWeek = registerRequest.DayOfWeek.ToString();
                    primaryTrigger.DayOfMonth = registerRequest.DayOfMonth;
                    // Only Default-condition triggers get LastTriggerTime reset when they are
                    // registered again. For other conditions the earlier LastTriggerTime is kept,
                    // and NextTriggerTime is never touched here.
                    if (registerRequest.PrimaryTriggerCondition == PrimaryTriggerCondition.Default)
                        primaryTrigger.LastTriggerTime = 0;
                    UnitOfWork.Repository<PrimaryTrigger>().Update(primaryTrigger);
                }
                else
                {
                    // A new row starts with LastTriggerTime and NextTriggerTime at 0, because the
                    // initializer sets neither one.
                    PrimaryTrigger newTrigger = new PrimaryTrigger() { EventName = eventName, PrimaryTriggercondition = registerRequest.PrimaryTriggerCondition.ToString(), TimeIntervalInMinutes = registerRequest.TimeIntervalInMinutes, TimeOfTheDay = registerRequest.TimeOfTheDay.ToUnixTimeStamp(), EventSource = registerRequest.EventSource, EventId = registerRequest.EventId, ExpiryHours = expiryHours, ModifiedTime = DateTime.Now.ToUnixTimeStamp(), LowerRandomNumberInDay = registerRequest.LowerRandomNumberInDay, UpperRandomNumberInDay = registerRequest.UpperRandomNumberInDay, DayOfWeek = registerRequest.DayOfWeek.ToString(), DayOfMonth = registerRequest.DayOfMonth, };
                    if (registerRequest.SecondaryTriggerConditions != null)
                    {
                        newTrigger.SecondaryTrigger = [];
                        foreach (var ele in registerRequest.SecondaryTriggerConditions)
                        {
                            newTrigger.SecondaryTrigger.Add(new SecondaryTrigger() { SecondaryTriggercondition = ele.ToString(), PrimaryTrigger = newTrigger, DiskSpace = registerRequest.DiskSpace, });
                        }
                    }
                    UnitOfWork.Repository<PrimaryTrigger>().Create(newTrigger);
                }

                UnitOfWork.CommitTransaction();
                success = true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred while saving the SetScheduleTriggerCriteria value: {ex.Message}");
                UnitOfWork.RollbackTransaction();
                success = false;
            }
            return success;
        }

        /// <summary>
        /// To Remove or Unsubscribe the scheduled Trigger Criteria
        /// </summary>
        /// <param name="eventName">eventName</param>
        /// <returns>True/False</returns>
        public bool RemoveScheduleTriggerCriteria(string eventName)
        {
            try
            {
                Logger.Debug($"Remove ScheduleTriggerCriteria : {eventName}");
                if (string.IsNullOrEmpty(eventName))
                    return false;

                UnitOfWork.BeginTransaction();
                // A missing row is not an error: the transaction still commits and the method
                // returns true. True means no exception occurred, not that a row was removed.
                PrimaryTrigger trigger = UnitOfWork.Repository<PrimaryTrigger>().Read().FirstOrDefault(x => x.EventName == eventName);
                if (trigger != null)
                    UnitOfWork.Repository<PrimaryTrigger>().Delete(trigger);
                UnitOfWork.CommitTransaction();

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured in RemoveScheduleTriggerCriteria: {ex.Message}");
                UnitOfWork.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// To Remove or Unsubscribe all the event scheduler trigger criteria
        /// </summary>
        /// <returns>True/False</returns>
        public bool DeleteAllTriggerCriteria()
        {
            try
            {
                // This method has no input check, and it returns true whenever the delete and the
                // commit finish without an exception.
                Logger.Info($"Delete All ScheduleTriggerCriteria");
                UnitOfWork.BeginTransaction();
                //delete all criteria's
                UnitOfWork.Repository<PrimaryTrigger>().Delete();
                UnitOfWork.CommitTransaction();
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured in DeleteAllTriggerCriteria : {ex.Message}");
                UnitOfWork.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Manage the last time scheduler performed
        /// </summary>
        /// <param name="eventName">eventName</param>
        /// <returns>true/false</returns>
        public bool UpdateLastTriggerTime(string eventName)
        {
            bool isLastTriggerModified = false;
            try
            {
                // update the last trigger modified time
                Logger.Info("Update LastTriggerTime of ScheduleTriggerCriteria");

                if (string.IsNullOrEmpty(eventName))
                    return false;
                UnitOfWork.BeginTransaction();
                // The row is stamped with the current local time. The method returns true only
                // when a row with this name existed.
                PrimaryTrigger triggerCriteria = UnitOfWork.Repository<PrimaryTrigger>().Read().FirstOrDefault(x => x.EventName == eventName);
                if (triggerCriteria != null)
                {
                    triggerCriteria.LastTriggerTime = DateTime.Now.ToUnixTimeStamp();
                    UnitOfWork.Repository<PrimaryTrigger>().Update(triggerCriteria);
                    isLastTriggerModified = true;
                }
                UnitOfWork.CommitTransaction();

                return isLastTriggerModified;

            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured in UpdateLastTriggerTime: {ex.Message}");
                UnitOfWork.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Manage the next time scheduler performed
        /// </summary>
        /// <param name="triggerCriteria">triggerCriteria</param>
        /// <returns>true/false</returns>
        public bool UpdateNextTriggerTime(PrimaryTrigger triggerCriteria)
        {
            bool isNextTriggerModified = false;
            try
            {
                // update the next trigger time
                Logger.Debug($"Update NextTriggerTime of ScheduleTriggerCriteria {triggerCriteria?.EventName}");

                // A null argument still opens and commits an empty transaction, and the method
                // then returns false.
                UnitOfWork.BeginTransaction();
                if (triggerCriteria != null)
                {
                    // The object is saved as passed, so the caller must set NextTriggerTime and
                    // any other changes on it beforehand. Nothing is reloaded from the database
                    // first.
                    UnitOfWork.Repository<PrimaryTrigger>().Update(triggerCriteria);
                    isNextTriggerModified = true;
                }
                UnitOfWork.CommitTransaction();

                return isNextTriggerModified;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured in UpdateNextTriggerTime: {ex.Message}");
                UnitOfWork.RollbackTransaction();
                return false;
            }
        }
    }
}
