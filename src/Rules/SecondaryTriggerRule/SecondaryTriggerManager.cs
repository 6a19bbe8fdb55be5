using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.Scheduler.DataStore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.DordeTor.Client.Plugin.Scheduler.Rules.SecondaryTriggerRule
{
    /// <summary>
    /// Evaluates the secondary conditions of a schedule; every one must pass
    /// </summary>
    public class SecondaryTriggerManager : ISecondaryTriggerManager
    {
        #region Variables

        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SecondaryTriggerManager));

        /// <summary>
        /// The registered secondary rules
        /// </summary>
        private readonly IEnumerable<ISecondaryTrigger> _secondaryTriggers;

        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of <see cref="SecondaryTriggerManager"/>
        /// </summary>
        /// <param name="secondaryTriggers">The registered secondary rules</param>
        public SecondaryTriggerManager(IEnumerable<ISecondaryTrigger> secondaryTriggers)
        {
            _secondaryTriggers = secondaryTriggers;
        }

        /// <summary>
        /// Runs the rule of every secondary condition of the trigger; rules are found by the stored
        /// condition plus "Rule".
        /// </summary>
        /// <param name="primaryTrigger">Instance of <see cref="PrimaryTrigger"/>.</param>
        /// <returns><c>True</c> when there are no secondary conditions or all pass; a condition without a rule fails.</returns>
        public bool SecondaryTriggerExecution(PrimaryTrigger primaryTrigger)
        {
            try
            {
                if (primaryTrigger.SecondaryTrigger == null || primaryTrigger.SecondaryTrigger.Count == 0)
                {
                    return true;
                }
                foreach (var secondaryTrigger in primaryTrigger.SecondaryTrigger)
                {
                    var rule = _secondaryTriggers.FirstOrDefault(x => x.GetType().Name == $"{secondaryTrigger.SecondaryTriggercondition}Rule");
                    if (rule == null || !rule.Execute(secondaryTrigger))
                    {
                        Logger.Info($"Secondary condition {secondaryTrigger.SecondaryTriggercondition} of {primaryTrigger.EventName} did not pass");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while executing secondary conditions : {ex.Message}");
            }
            return false;
        }
        #endregion
    }
}
