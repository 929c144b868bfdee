/*
 * Provides a small test runner and equality assertions. startTest scans every type in the
 * executing assembly for public methods marked with the Test attribute and invokes each one in
 * turn. A failing assertion throws, which stops the run at that test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TempReportCore.UnitTests
{
    public class Test : Attribute
    {
    }

    public class UnitTestEngine
    {


        public static void startTest()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            foreach (Type t in a.GetTypes())
            {
                foreach (MethodInfo m in t.GetMethods())
                {
                    foreach (Test test in m.GetCustomAttributes(typeof(Test), false))
                    {
                        // A marked method that is not static, or that takes parameters, aborts the
                        // whole run rather than being skipped.
                        if (!m.IsStatic) throw new Exception("Methods with [Test] attribute must be static!");
                        if (m.GetParameters().Count() != 0) throw new Exception("Methods with [Test] attribute must have zero parameters!");
                        m.Invoke(null, null);
                    }
                }
            }
        }


        public static void AssertEquals<T>(T item1, T item2)
        {
            // Object.Equals treats two nulls as equal and otherwise uses the first item's Equals.
            if (!Object.Equals(item1, item2))
                throw new Exception("Fail");
            return;
        }
        /// <summary>
        /// Two null lists are equal; one null, differing counts, or a difference at any index
        /// throws, so element order matters.
        /// </summary>
        public static void AssertEquals<T>(List<T> array1, List<T> array2)
        {
            if (array1 == null || array2 == null)
            {
                if (array1 == null && array2 == null) return;
                throw new Exception("Fail");
            }
            if (array1.Count != array2.Count) throw new Exception("Fail");

            for (int i = 0; i < array1.Count; i++)
            {
                if (!Object.Equals(array1[i], array2[i]))
                    throw new Exception("Fail");
            }
            return;
        }
    }

}
