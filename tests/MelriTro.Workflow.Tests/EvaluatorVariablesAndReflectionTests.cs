/*
 * Unit tests of single workflow engine parts. They cover WFEvaluator quoting a string literal in a
 * generated filter, VariablesProcessImpl answering approval questions for an activity with no
 * assignments, SVCoreUtility converting numbers under a comma-decimal culture, and
 * ReflectionWrapper finding a nested field's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using MelriTro.DAL;
using MelriTro.SVRemotable;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.SapPosting;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Workflow.Tests
{
    /// <summary>
    /// Cases of the workflow engine (030) and its shared part (031).
    /// </summary>
    public class EvaluatorVariablesAndReflectionTests
    {
        /// <summary>
        /// Public fields, not properties, form the path Header.Item.Amount that the reflection test
        /// walks.
        /// </summary>
        public class Amounts { public decimal Amount; }
        public class Header { public Amounts Item; }
        public class Posting { public Header Header; }

        [Fact]
        public void AFilterQuotesAStringLiteralOnceAndDoublesItsQuotes()
        {
            var evaluator = new WFEvaluator(new SVDateTime(NullLoggerFactory.Instance), NullLoggerFactory.Instance);

            // The quote in O'Brien is doubled and the literal is wrapped once in single quotes,
            // giving 'O''Brien'. The field becomes a JSON_VALUE over [Data], and the expected text
            // starts with a space.
            Assert.Equal(" JSON_VALUE([Data], '$.[Vendor]') ='O''Brien'", evaluator.GenerateFilter("[Vendor] == \"O'Brien\"", new Hashtable()));
        }

        [Fact]
        public void AnActivityWithoutAssignmentsIsNotApproved()
        {
            var definition = new WFProcDefModel
            {
                Name = "Purchase",
                WFActivityDef = new List<WFActivityDefModel>
                {
                    new WFActivityDefModel { Name = "Review", InternalTag = 2, Type = WFActivityType.Approval, ApprovalType = ApprovalType.UNANIMOUS },
                }
            };
            var process = new WF_Process { Name = "PO-1", WFAssignment = new List<WF_Assignment>() };
            // The constructor is not public, so it is called through Activator with NonPublic
            // flags. The arguments are the process, the definition, three nulls and the logger
            // factory.
            var variables = (IWFVariables)Activator.CreateInstance(typeof(VariablesProcessImpl), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { process, definition, null, null, null, NullLoggerFactory.Instance }, null);

            // With an empty assignment list, an activity counts neither as approved nor as
            // auto-approved.
            Assert.False(variables.isApproved("Review"));
            Assert.False(variables.isAutoApproved("Review"));
        }

        [Fact]
        public void NumbersOfAFormAreReadWithTheirDecimalPointUnderACommaCulture()
        {
            // The culture is saved and restored in finally, so later code on this thread does not
            // run under de-DE.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // de-DE uses a comma as decimal separator, yet "1.5" must still read as one and a
                // half.
                Assert.Equal(1.5m, SVCoreUtility.ConvertObject("1.5", "decimal"));
                Assert.Equal(1.5d, SVCoreUtility.ConvertObject("1.5", "double"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheTypeOfAFieldInANestedStructureIsFound()
        {
            // new Posting() leaves Header null, so the type must come from the declared field
            // types, not from values.
            Assert.Equal(typeof(decimal), new ReflectionWrapper(new Posting()).GetObjectType("Header.Item.Amount"));
        }
    }
}
