/*
 * Holds toolbar statistics in memory: processed, blocked and ignored counts, both global and for
 * one user. It also keeps community base counts for processed and blocked, a float factor for
 * each, and a timestamp for the community base values. Every member is a plain get/set property
 * with no checks or computation, and Clone copies them all through the public setters.
 */
using System;

using PellaLor.Common;

namespace PellaLor.Enterprise.Data
{
    public sealed class ToolbarUserStatisticsContainer : ICloneable<ToolbarUserStatisticsContainer>
    {
        private const byte VERSION = 1;
        
        private ulong _globalProcessed;
        private ulong _globalBlocked;
        private ulong _globalIgnored;
        
        /// <summary>
        /// The user counts are fields separate from the global ones, so setting one never changes
        /// the other.
        /// </summary>
        private ulong _userProcessed;
        private ulong _userBlocked;
        private ulong _userIgnored;
        
        /// <summary>
        /// Exposed as CommunityProcessed and CommunityBlocked. The getters return these stored base
        /// values as they are, with no factor applied.
        /// </summary>
        private ulong _communityBaseProcessedValue;
        private ulong _communityBaseBlockedValue;
        
        /// <summary>
        /// Stored and copied alongside the base values. Nothing in this class multiplies by them,
        /// and they start at 0.
        /// </summary>
        private float _communityProcessedFactor;
        private float _communityBlockedFactor;
        
        /// <summary>
        /// Starts at a fixed UTC value from the initializer rather than DateTime.MinValue, so a
        /// timestamp that was never set still has Kind Utc, and Clone copies it unchanged.
        /// </summary>
        private DateTime _communityBaseValueTimestamp = new DateTime(2000, 01, 01, 0, 0, 0, DateTimeKind.Utc);
        
        
        public ToolbarUserStatisticsContainer
            (
            )
        {
        }

        public ulong GlobalProcessed
        {
            get { return this._globalProcessed; }
            set { this._globalProcessed = value; }
        }

        public ulong GlobalBlocked
        {
            get { return this._globalBlocked; }
            set { this._globalBlocked = value; }
        }

        public ulong GlobalIgnored
        {
            get { return this._globalIgnored; }
            set { this._globalIgnored = value; }
        }

        public ulong UserProcessed
        {
            get { return this._userProcessed; }
            set { this._userProcessed = value; }
        }

        public ulong UserBlocked
        {
            get { return this._userBlocked; }
            set { this._userBlocked = value; }
        }

        public ulong UserIgnored
        {
            get { return this._userIgnored; }
            set { this._userIgnored = value; }
        }

        public ulong CommunityProcessed
        {
            get { return this._communityBaseProcessedValue; }
            set { this._communityBaseProcessedValue = value; }
        }

        public ulong CommunityBlocked
        {
            get { return this._communityBaseBlockedValue; }
            set { this._communityBaseBlockedValue = value; }
        }

        public float CommunityProcessedFactor
        {
            get { return this._communityProcessedFactor; }
            set { this._communityProcessedFactor = value; }
        }

        public float CommunityBlockedFactor
        {
            get { return this._communityBlockedFactor; }
            set { this._communityBlockedFactor = value; }
        }
        
        public DateTime CommunityBaseValueTimestamp
        {
            get { return this._communityBaseValueTimestamp; }
            set { this._communityBaseValueTimestamp = value; }
        }
        
        /// <summary>
        /// Copies each of the eleven properties through its setter. A field added later must also
        /// be listed here, or the clone gets that field's default instead of the source's value.
        /// </summary>
        public ToolbarUserStatisticsContainer Clone
            (
            )
        {
            return new ToolbarUserStatisticsContainer
                {
                    CommunityBlocked = this.CommunityBlocked,
                    CommunityBlockedFactor = this.CommunityBlockedFactor,
                    CommunityProcessed = this.CommunityProcessed,
                    CommunityProcessedFactor = this.CommunityProcessedFactor,
                    CommunityBaseValueTimestamp = this.CommunityBaseValueTimestamp,
                    GlobalBlocked = this.GlobalBlocked,
                    GlobalIgnored = this.GlobalIgnored,
                    GlobalProcessed = this.GlobalProcessed,
                    UserBlocked = this.UserBlocked,
                    UserIgnored = this.UserIgnored,
                    UserProcessed = this.UserProcessed
                };
        }
    }
}
