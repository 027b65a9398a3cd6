/*
 * Immutable record bundling process flags, headset state, an auto-detection result and a time;
 * init-only properties fix each value when the instance is created.
 */
using System;
using ZalroZa.Models;

namespace ZalroZa.Services
{
    public sealed record LinkConfirmationInputs
    {
        public bool MetaRunning { get; init; }
        public bool VrRunning { get; init; }
        public bool HeadsetConnected { get; init; }
        public UsbHeadsetState HeadsetState { get; init; }
        public bool AutoLinkDetectedNow { get; init; }
        public LinkConfirmationSource AutoDetectionSource { get; init; }
        /// <summary>
        /// Set by whoever creates the record, not read from the clock here.
        /// </summary>
        public DateTimeOffset NowUtc { get; init; }
    }
}
