/*
 * Orders alarm view models by state rank first, then by numeric priority, then by occurrence time,
 * so a sorted list groups alarms by acknowledgement state. Lower state ranks compare greater, so
 * in an ascending sort they come last.
 */
using System;
using System.Collections.Generic;
using Velledex.DeltaVMobile.ViewModels;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class AlarmViewModelComparer : IComparer<AlarmViewModel>
    {
        public int Compare(AlarmViewModel x, AlarmViewModel y)
        {
            //State priority
            int xStatePriority = getStatePriority(x.State);
            int yStatePriority = getStatePriority(y.State);

            // Worked example: x.State "ACTUNACK" ranks 1 and y.State "actack" ranks 3; since 1 < 3
            // the method returns 1 and x sorts after y.
            if (xStatePriority < yStatePriority)
            {
                return 1;
            }
            if (yStatePriority < xStatePriority)
            {
                return -1;
            }

            //alarm priority
            if (x.PriorityInt > y.PriorityInt)
            {
                return 1;
            }
            if (y.PriorityInt > x.PriorityInt)
            {
                return -1;
            }

            //Time of occurance

            if ((x.TimeIn != null && y.TimeIn == null)
                ||
                (x.TimeIn != null && y.TimeIn == null))
            {
                return 1;
            }
            if ((x.TimeIn == null && y.TimeIn != null)
                ||
               (x.TimeIn == null && y.TimeIn != null))
            {
                return -1;
            }
            if ((x.TimeIn == null && y.TimeIn == null)
               ||
               (x.TimeIn == null && y.TimeIn == null))
            {
                return 0;
            }


            // Both times are set here, so the later occurrence compares greater.
            return ((DateTime)x.TimeIn).CompareTo((DateTime)y.TimeIn);
        }

        private int getStatePriority(string state)
        {
            // State must not be null because ToLower is called on it. Matching ignores case, and
            // any unlisted state gets rank 5.
            switch (state.ToLower())
            {
                case "actunack":
                    return 1;
                case "inactunack":
                    return 2;
                case "actack":
                    return 3;
                case "opsup":
                    return 4;
                default:
                    return 5;
            }
        }
    }
}
