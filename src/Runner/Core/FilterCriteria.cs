/*
 * Holds the options that TestFinder uses to choose tests: target, variant, platform, relative
 * namespace, test name, a fully resolved scope, a glob and a DeltaRun timestamp. Its flag
 * properties report which of these are set. An unset DeltaRun keeps its default of
 * DateTime.MinValue, which TestFinder reads as no delta filter.
 */
using System;

namespace Runner.Core
{
	public class FilterCriteria
	{
		#region Properties

		public String TargetName { get; set; }
		public String VariantName { get; set; }
		public String PlatformName { get; set; }
		public String RelativeNamespace { get; set; }
		public String TestName { get; set; }
		public string FullyResolvedScope { get; set; }
		public string Glob { get; set; }
		public DateTime DeltaRun { get; set; }

		/// <summary>
		/// True when at least one of target, variant or platform is non-empty. The test name and
		/// namespace are not counted.
		/// </summary>
		public bool HasAnyValidScope
		{
			get { return (!String.IsNullOrEmpty(TargetName) || !String.IsNullOrEmpty(VariantName) || !String.IsNullOrEmpty(PlatformName));}
		}

		public bool HasValidGlob
		{
			get { return !String.IsNullOrEmpty(Glob) && !String.IsNullOrWhiteSpace(Glob); }
		}

		public bool HasValidFullyResolvedScope
		{
			get { return !String.IsNullOrEmpty(FullyResolvedScope) && !String.IsNullOrWhiteSpace(FullyResolvedScope); }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Every constructor chains here, so PlatformName starts as an empty string rather than
		/// null.
		/// </summary>
		public FilterCriteria()
		{
			PlatformName = String.Empty;
		}

		public FilterCriteria(String variantName)
			:this()
		{
			VariantName = variantName;
		}

		public FilterCriteria(String variantName, String relativeNamespace)
			: this(variantName)
		{
			RelativeNamespace = relativeNamespace;
		}

		public FilterCriteria(String variantName, String relativeNamespace, String testName)
			: this(variantName, relativeNamespace)
		{
			TestName = testName;
		}

		#endregion
	}
}
