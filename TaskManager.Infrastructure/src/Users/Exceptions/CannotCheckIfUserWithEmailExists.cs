/*
 * Thrown when the email-existence check gets an unexpected HTTP status. The message includes the
 * email and the status text.
 */
using System;

namespace TaskManager.Infrastructure.Users.Exceptions {
    public class CannotCheckIfUserWithEmailExists : Exception {
        public CannotCheckIfUserWithEmailExists(string email, string responseStatusCode)
            : base($"Cannot verify if user with email={email} exists, response code: {responseStatusCode}") {
        }
    }
}
