/*
 * Checks how rule values reach an alert, with the same ServiceRun harness as the job tests. It
 * covers substitution of $name$ tokens and the cutting of long values. It also covers choosing
 * rules by the alert's own source, skipping alerts already in the marker state, and leaving alerts
 * whose class filter cannot be resolved.
 */
using System.Linq;
using Xunit;
using static AlertUpdaterService.Tests.ServiceRun;

namespace AlertUpdaterService.Tests
{
    /// <summary>
    /// The rule handling that the alert update rests on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ValuesAreSubstitutedCutAndSetFromTheAlertsOwnSource()
        {
            string longValue = new string('x', 300);
            string rules = Rules(Source(RuleA, "CustomField1", longValue, "", "CustomField2", "$Description$", "", "CustomField3", "$NoSuchToken$", "", "ResolutionState", "42", "")
                + Source(RuleB, "ResolutionState", "300", "", "CustomField5", "$Severity$", ""));
            // Comments between the elements are not rules.
            rules = rules.Replace("<Properties>", "<!-- source --><Properties>").Replace("<Property ", "<!-- rule --><Property ");
            using (var run = new ServiceRun(rules, Group(Alert(Alert1, RuleA) + Alert(Alert2, RuleB, "Severity='Error'"))))
            {
                run.Start();
                run.WaitFor(() => run.EventIds().Count(id => id == 799) == 2);
                run.Stop();

                var first = run.AlertInGroup(Alert1);
                string cut = (string)first.Attribute("CustomField1");
                // Assert.StartsWith takes the expected start first, so cut must be a prefix of the
                // 300 x's, between 1 and 255 characters long.
                Assert.InRange(cut.Length, 1, 255);
                Assert.StartsWith(cut, longValue);
                Assert.Equal("Null value", (string)first.Attribute("CustomField2"));
                Assert.Equal("$NoSuchToken$", (string)first.Attribute("CustomField3"));
                Assert.Equal("42", (string)first.Attribute("ResolutionState"));
                var second = run.AlertInGroup(Alert2);
                // 300 does not fit the byte ResolutionState of the alert, and the test expects the
                // alert to end at the global 251 instead.
                Assert.Equal("251", (string)second.Attribute("ResolutionState"));
                Assert.Equal("Error", (string)second.Attribute("CustomField5"));
                Assert.Null(second.Attribute("CustomField1"));
            }
        }

        [Fact]
        public void MarkerStateComesFromTheRulesFileAndAnUnknownClassLeavesTheAlert()
        {
            string rules = Rules(Source(RuleA, "Owner", "Operations", "") + Source(RuleB, "Owner", "Operations", WindowsClass), "250");
            // Alert1 already stands at the rules' global 250, which is not among the excluded 255,
            // yet it is expected untouched. Alert3's RuleB filters on a class the group file does
            // not hold, and it keeps its state and ConnectorId. The run waits for a 710 entry
            // beside the 799.
            string group = Group(Alert(Alert1, RuleA).Replace("'0'", "'250'") + Alert(Alert2, RuleA) + Alert(Alert3, RuleB));
            using (var run = new ServiceRun(rules, group))
            {
                run.Start();
                run.WaitFor(() => run.EventIds().Contains(799) && run.EventIds().Contains(710));
                run.Stop();

                Assert.Equal(new[] { "250", "250", "0" }, new[] { Alert1, Alert2, Alert3 }.Select(id => (string)run.AlertInGroup(id).Attribute("ResolutionState")));
                Assert.Equal(new[] { null, "Operations", null }, new[] { Alert1, Alert2, Alert3 }.Select(id => (string)run.AlertInGroup(id).Attribute("Owner")));
                Assert.NotNull(run.AlertInGroup(Alert3).Attribute("ConnectorId"));
            }
        }
    }
}
