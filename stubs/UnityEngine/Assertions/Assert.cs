// Stand-in for Unity's UnityEngine.Assertions: a failed assertion logs an error, as the engine does in a
// development build, or throws AssertionException when raiseExceptions is set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions = false;

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
            {
                Fail("Value was False\nExpected: True", message);
            }
        }

        public static void IsNotNull<T>(T value, string message = null) where T : class
        {
            if (value == null || (value is Object obj && !obj))
            {
                Fail("Value was Null\nExpected: Value was not Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected))
            {
                Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
            }
        }

        private static void Fail(string failure, string message)
        {
            if (raiseExceptions)
            {
                throw new AssertionException(failure, message);
            }
            Debug.LogError(new AssertionException(failure, message).Message);
        }
    }

    public class AssertionException : Exception
    {
        private readonly string _userMessage;

        public AssertionException(string message, string userMessage) : base(message)
        {
            _userMessage = userMessage;
        }

        public override string Message => "Assertion failure. " + base.Message + (_userMessage != null ? "\n" + _userMessage : "");
    }
}
