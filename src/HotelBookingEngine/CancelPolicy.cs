/*
 * Builds cancellation penalty windows and labels rates as refundable or not by comparing deadlines
 * with the local current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HotelBookingEngine
{
    public static class CancelPolicy
    {
        public static string getCnxPolicy(DateTime deadline, int prePaymentDeadline)
        {
            // Suppose a deadline is 10 days ahead and prePaymentDeadline is 3. The shifted
            // deadline is 7 days ahead, still in the future, so the result is Refundable. A
            // deadline 2 days ahead with the same 3 is already past, so the result is Non
            // Refundable.
            return deadline.AddDays(-prePaymentDeadline) > DateTime.Now ? "Refundable" : "Non Refundable";
        }

        public static string getCnxPolicy(CancelPenaltyType[] cancelPenalties)
        {
            // Uses the earliest penalty start with no offset; an empty array makes Min throw.
            return getCnxPolicy(cancelPenalties.Min(penalty => penalty.Start), 0);
        }

        public static void getCancelPolicyDeadLine(ref CancelPenaltyType cancelPenalty, Agent agent, DateTime deadline, DateTime toDate, string traceId, string supplier, ref List<CancelPenaltyType> cancelPenalties)
        {
            DateTime start = deadline.AddDays(-agent.PrePaymentDeadline);
            // A shifted deadline that has already passed is clamped to now.
            cancelPenalty.Start = start < DateTime.Now ? DateTime.Now : start;
            cancelPenalty.End = toDate;
            cancelPenalties.Add(cancelPenalty);
        }

        public static void getDefaultCancelPolicy(ref CancelPenaltiesType cancelPolicies, DateTime end)
        {
            CancelPenaltyType penalty = new CancelPenaltyType
            {
                AmountPercent = new AmountPercentType { BasisType = AmountPercentTypeBasisType.PercentOfStayExclTaxes, Percent = 100 },
                Start = DateTime.Now,
                End = end
            };
            // Replaces any earlier penalties with a single one that charges 100% of the stay
            // excluding taxes, from now until end.
            cancelPolicies.CancelPenalties = new CancelPenaltyType[] { penalty };
        }
    }
}
