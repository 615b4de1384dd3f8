/*
 * Checks two CoreLibrary pieces in isolation. One is OAuth request signing, made deterministic by
 * fixing the builder's private nonce and timestamp through reflection after the consumer
 * credentials come from environment variables. The other is error event reporting, which with
 * service notification turned off must write the event as a file into a Queued_ folder under the
 * report path.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Xunit;

namespace Dorleren.Cartography.Tests.CoreLibrary
{
    public class CoreLibraryTests
    {
        [Fact]
        public void OAuthSignatureMatchesThePublishedExample()
        {
            // The builder reads the consumer key and secret from these environment variables, so
            // they are set before it is created.
            Environment.SetEnvironmentVariable("DORLEREN_OAUTH_CONSUMER_KEY", "dpf43f3p2l4k3l03");
            Environment.SetEnvironmentVariable("DORLEREN_OAUTH_CONSUMER_SECRET", "kd24iq12o263ja94");
            var builder = new OAuthRequestBuilder("http://photos.example.net/photos?file=vacation.jpg&size=original");
            // Nonce and timestamp are private fields and normally vary per request; fixing them
            // makes the signature reproducible.
            typeof(OAuthRequestBuilder).GetField("m_nonce", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(builder, "kllo9940pd9333jh");
            typeof(OAuthRequestBuilder).GetField("m_timestamp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(builder, "1191242096");

            var signature = builder.GenerateSignatureWithToken("GET", "nnch734d00sl2jdk", "pfsferu6ol9j7j98");

            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", signature);
            // The header carries the same signature percent-encoded, with +, / and = written as
            // %2B, %2F and %3D.
            Assert.Contains("oauth_signature=\"tR3%2BTy81lMeYAr%2FFid0kMTYa%2FWM%3D\"", builder.GenerateHeader("nnch734d00sl2jdk", signature));
        }

        [Fact]
        public void QueuedErrorEventLandsAsAFileInItsQueueFolder()
        {
            Assert.NotNull(TestEnvironment.ProgramData);
            GLog.Initialize("Dorleren.Cartography.MapUpdate.Client.renu");
            // Service notification is switched off, so the test looks for the event only where it
            // is queued on disk.
            CoreEventReporter.ShouldNotifyService = false;
            // A fresh marker lets Single pick this run's event out of any earlier queued ones.
            var marker = Guid.NewGuid().ToString("N");

            CoreEventReporter.LogErrorEvent("failed " + marker, new InvalidOperationException(marker));

            // Each Queued_ folder is expected to hold one event XML file; folders without it are
            // skipped.
            var queued = Directory.GetDirectories(CoreEventReporter.ErrorEventReportPath, "Queued_*")
                                  .Select(x => Path.Combine(x, CoreEventReporter.EventXmlFileName))
                                  .Where(File.Exists).Select(File.ReadAllText)
                                  .Single(x => x.Contains("failed " + marker));
            Assert.Contains("InvalidOperationException", queued);
        }
    }
}
