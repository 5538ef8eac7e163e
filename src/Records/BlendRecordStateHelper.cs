/*
 * Grades batching deviations. The detail overload computes a detail's percent deviation and sets a
 * colour state from threshold ratios, which the client may supply. The record overload then rolls
 * the detail states up into the record, so it must run after every detail is checked.
 */
using Zalvotia.Ics.Blend.Clients;
using Zalvotia.Ics.Blend.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvotia.Ics.Blend.Records
{
    public static class BlendRecordStateHelper
    {

        public static void Check(BlendClient client,BlendDetail detail)
        {
            // Client thresholds replace the detail's own only for this material type and only when
            // ValueC is positive.
            if (client.ValueC > 0 && detail.MaterialType == "骨料")
            {
                detail.Ratio1 = client.ValueC;
                detail.Ratio2 = client.ValueZ;
                detail.Ratio3 = client.ValueG;
            }
            // Deviation is relative to the actual weight, in percent with two decimals, rounded
            // half to even. Example: plan 95, fact 100 gives 50000/100 = 500, so Ratio is 5; a zero
            // actual weight yields 0.
            detail.Ratio = detail.FactAmnt == 0 ? 0 : Convert.ToInt32(((detail.FactAmnt - detail.PlanAmnt) * 10000) / detail.FactAmnt) / 100d;
            // Without a positive first threshold, the state keeps whatever value it had before.
            if (detail.Ratio1 > 0 )
            {
                var ratio = Math.Abs(detail.Ratio);
                if (ratio > detail.Ratio1)
                {
                    // The highest threshold is tested first; with thresholds 2, 3 and 5, a
                    // deviation of 4 gives Orange.
                    if (ratio > detail.Ratio3)
                    {
                        detail.State = BlendRecordState.Red;
                    }
                    else if (ratio > detail.Ratio2)
                    {
                        detail.State = BlendRecordState.Orange;
                    }
                    else
                    {
                        detail.State = BlendRecordState.Yellow;
                    }
                }
                else
                {
                    detail.State = BlendRecordState.Wight;
                }

            }
        }
        public static void Check(BlendRecord record, List<BlendDetail> details)
        {
            if (details == null || details.Count == 0)
            {
                record.State = BlendRecordState.Wight;
                record.IsQualified = true;
                return;
            }
            // The record takes the greatest detail state by enum value and is qualified only when
            // that state is Wight.
            record.State = details.Max(d => d.State);
            record.IsQualified=record.State==BlendRecordState.Wight;
        }
    }
}
