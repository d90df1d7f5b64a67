/*
 * Base for tests run by hand: a subclass implements Run and calls the Assert overloads. When a
 * condition is false, each overload throws a plain Exception naming the test class, plus the
 * assertion's name when one is given or taken from the delegate. RunAll runs tests in order and
 * prints a start and an OK line around each. The first failure propagates and stops the remaining
 * tests.
 */
namespace Welnevan.AppFwExt
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    public abstract class UnitTest
    {
        protected UnitTest()
        {
        }

        public void Assert(Boolean mustbeTrue)
        {
            if (!mustbeTrue)
            {
                throw new Exception("Assertation failed in test " + this.GetType().Name);
            }
        }

        public void Assert(Func<Boolean> func, String funcName)
        {
            if (!func.Invoke())
            {
                throw new Exception(String.Format("Assertation {0} failed in test {1}!", funcName, this.GetType().Name));
            }
        }

        [DebuggerStepThrough]
        public void Assert(Boolean mustBeTrue, String assertationName)
        {
            if (!mustBeTrue)
            {
                throw new Exception(String.Format("Assertation {0} failed in test {1}!", assertationName, this.GetType().Name));
            }
        }

        /// <summary>
        /// Failures are labelled with the name of the method the delegate points to.
        /// </summary>
        private static String GetMethodName(Delegate d)
        {
            return d.Method.Name;
        }

        /// <summary>
        /// These overloads evaluate the predicate with the given arguments. DebuggerStepThrough
        /// keeps the debugger from stepping into them.
        /// </summary>
        [DebuggerStepThrough]
        public void Assert<T1>(Func<bool> func)
        {
            this.Assert(func.Invoke(), GetMethodName(func));
        }

        [DebuggerStepThrough]
        public void Assert<T1>(Func<T1, bool> func, T1 p1)
        {
            this.Assert(func.Invoke(p1), GetMethodName(func));
        }

        [DebuggerStepThrough]
        public void Assert<T1, T2>(Func<T1, T2, bool> func, T1 p1, T2 p2)
        {
            this.Assert(func.Invoke(p1, p2), GetMethodName(func));
        }

        [DebuggerStepThrough]
        public void Assert<T1, T2, T3>(Func<T1, T2, T3, bool> func, T1 p1, T2 p2, T3 p3)
        {
            this.Assert(func.Invoke(p1, p2, p3), GetMethodName(func));
        }

        [DebuggerStepThrough]
        public void Assert<T1, T2, T3, T4>(Func<T1, T2, T3, T4, bool> func, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            this.Assert(func.Invoke(p1, p2, p3, p4), GetMethodName(func));
        }

        /// <summary>
        /// With stopPerTest, waits for Enter after each passing test. A failing Run throws out of
        /// the loop, so its OK line is not printed and later tests never start.
        /// </summary>
        public static void RunAll(IEnumerable<UnitTest> tests, Boolean stopPerTest = false)
        {
            foreach (UnitTest test in tests)
            {
                Console.WriteLine(">>>>>>>>> Running test {0} >>>>>>>>>>>", test.GetType().Name);
                test.Run();
                Console.WriteLine(">>>>>>>>> Test {0} OK.\n", test.GetType().Name);
                if (stopPerTest) Console.ReadLine();
            }
        }

        public abstract void Run();
    }
}
