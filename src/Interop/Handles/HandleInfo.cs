/*
 * Holds the descriptive state of one handle: the handle and a context pointer, a name, a path, a
 * description and an active flag. The getters and setters read and write the fields directly, with
 * no validation and no locking.
 */
using System;
using System.Runtime.CompilerServices;
namespace Interop.Handles
{
	internal sealed class HandleInfo
	{
		private IntPtr handle;

		private IntPtr context;

		private string name;

		private string path;

		private string description;

		private bool isActive;

		/// <summary>
		/// The only member exposed as a property; every other field goes through a Get/Set method
		/// pair.
		/// </summary>
		public IntPtr Handle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.handle;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.handle = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IntPtr GetContext()
		{
			return this.context;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetContext(IntPtr context)
		{
			this.context = context;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetName()
		{
			return this.name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetName(string name)
		{
			this.name = name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetPath()
		{
			return this.path;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetPath(string path)
		{
			this.path = path;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDescription()
		{
			return this.description;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetDescription(string description)
		{
			this.description = description;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsActive()
		{
			return this.isActive;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetActive(bool active)
		{
			this.isActive = active;
		}

		/// <summary>
		/// Leaves every field at its default: zero pointers, null strings and inactive.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public HandleInfo()
		{
		}
	}
}
