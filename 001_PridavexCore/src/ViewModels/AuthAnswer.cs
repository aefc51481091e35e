using System;

namespace Pridavex.Core.ViewModels
{
    /// <summary>
    /// Turns an authentication choice into an allowed flag and a reason string. Allow gives true
    /// and "true". Deny gives false and "deny". Fraud gives false and "fraud".
    /// </summary>
    public class AuthAnswer
    {
        public enum Answer
        {
            None,
            Allow,
            Deny
            , Fraud
        }

        public const string Allow = "true";
        public const string Deny  = "deny";
        public const string Fraud = "fraud";

        public bool Allowed { get; private set; }

        public string Reason { get; private set; }

        public AuthAnswer()
        {
        }


        public AuthAnswer(Answer answer)
        {
            switch (answer)
            {
                case Answer.Allow:
                    SetAuthAnswer(true, Allow);

                    break;
                case Answer.Deny:
                    SetAuthAnswer(false, Deny);

                    break;
                case Answer.Fraud:
                    SetAuthAnswer(false, Fraud);

                    break;
                case Answer.None:
                default:
                    // None and any value outside the enum throw instead of producing an answer.
                    throw new ArgumentOutOfRangeException(nameof(answer), answer, null);
            }
        }


        /// <summary>
        /// Public, so any flag and reason pair can be set, including pairs the constructor never
        /// produces.
        /// </summary>
        public void SetAuthAnswer(bool allow, string reason)
        {
            Allowed = allow;
            Reason  = reason;
        }
    }
}
