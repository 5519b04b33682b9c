/*
 * Exception whose message says user profile initialization has not finished yet.
 */
using System;

namespace TaskManager.Client.Api.Accounts.Exceptions
{
    public class UserProfileInitializationNotFinished : Exception
    {
        public UserProfileInitializationNotFinished() : base("User profile initialization not finished")
        {
        }
    }
}
