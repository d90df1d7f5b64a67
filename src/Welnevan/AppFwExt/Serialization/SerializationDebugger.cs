/*
 * Tracks nesting while objects are serialized or deserialized, so Push and Pop must come in pairs
 * around each object. With tracing on, a stack of labels builds a readable path to the current
 * object. During serialization only, a depth counter throws past MaxDepth (20 by default) to stop
 * cycles in the object graph.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Welnevan.AppFwExt.Serialization
{
	public class MaxDepthOverflowException : Exception
	{
		public MaxDepthOverflowException() : base("ActualDepth has run over MaxDepth: possibly Circles in object graph!")
		{
		}
	}


	public class SerializationDebugger
	{
		private bool mTracingEnabled;
		private int mActualDepth;
		private int mMaxDepth = 20;
		private bool mDeserialization;
		private Stack<string> mObjectTrace = new Stack<string>();

		public SerializationDebugger(bool pDeserialization)
		{
			mDeserialization = pDeserialization;
		}

		public bool TracingEnabled
		{
			get { return mTracingEnabled; }
			set { mTracingEnabled = value; }
		}

		public void Push(string pObjectName, string pObjectTypeName)
		{
			if (mTracingEnabled)
			{
				// Push("Foo", "Bar") stores "[Foo (Bar)]"; a null type name stores just "[Foo]".
				if (pObjectTypeName != null)

					mObjectTrace.Push(String.Format("[{0} ({1})]", pObjectName, pObjectTypeName));
				else
					mObjectTrace.Push("[" + pObjectName + "]");
			}

			// Depth is counted only when serializing, so a debugger built for deserialization
			// never throws here.
			if (!mDeserialization)
			{
				++mActualDepth;
				// The counter is raised before the test: with MaxDepth 20, the 21st nested Push
				// throws.
				if (mActualDepth > MaxDepth)
				{
					throw new MaxDepthOverflowException();
				}
			}
		}

		public void Pop()
		{
			if (mTracingEnabled)
			{
				mObjectTrace.Pop();
			}

			if (!mDeserialization)
				--mActualDepth;
		}

		public string ObjectTrace
		{
			get
			{
				if (!mTracingEnabled)
					return "Debugger is disabled!";

				StringBuilder sb = new StringBuilder();
				// A Stack enumerates from the newest entry, so the trace lists the innermost
				// object first.
				foreach (string s in mObjectTrace)
				{
					sb.Append("-> ");
					sb.Append(s);
					sb.Append(' ');
				}

				return sb.ToString();
			}
		}

		public int MaxDepth
		{
			get { return mMaxDepth; }
			set { mMaxDepth = value; }
		}

		public int ActualDepth { get { return mActualDepth; } }
	}
}
