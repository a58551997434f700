/*
 * Data describing a voice and its account. Its trial status is resolved from
 * VoiceForPurposeService in the app container on every read.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Extensions;
using System;

namespace Matrix.Shared.Utility.VoiceForPurpose
{
    public class VoiceForPurposeVoiceInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ImageSource { get; set; }

        public string Age { get; set; }

        public Language Language { get; set; }

        public string Description { get; set; }

        public VoiceForPurposeVoiceAccountTypes VoiceAccountType { get; set; }

        public AccountLoginData VoiceAccountLoginData { get; set; }

        /// <summary>
        /// Falls back to 0 when the container or the service is absent, or when any lookup throws.
        /// </summary>
        public int TrialDaysLeft
        {
            get
            {
                try
                {
                    return App.Container?.Resolve<VoiceForPurposeService>()?.AvaiableDaysLeftForVoiceWithID(Id) ?? 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// A missing container or service, or any exception, reports the trial as ended.
        /// </summary>
        public bool TrialEnded
        {
            get
            {
                try
                {
                    return App.Container?.Resolve<VoiceForPurposeService>()?.IsTrialExpired(Id) ?? true;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }
    }

}
