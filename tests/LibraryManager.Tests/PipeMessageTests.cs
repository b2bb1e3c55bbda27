/*
 * Checks that PipeMessage.ToString and FromString carry every field of a message through one line
 * of JSON, and how FromString handles missing fields and malformed input.
 */
using PipeCommons;
using System;
using Xunit;

namespace LibraryManager.Tests {
    public class PipeMessageTests {
        [Fact]
        public void ExtractCommandSurvivesTheLine() {
            var sent = new PipeMessage(@"C:\lib.7z", "LibA", @"C:\dest", PipeMessageTypes.ExtractCmd) {
                ExtraArgs = new[] { "/SevenZipSharpSetFileTimeWhenExtracted=true" }
            };

            string line = PipeMessage.ToString(sent);
            PipeMessage got = PipeMessage.FromString(line);

            // Peers read messages with ReadLine, so a line break inside the serialized text would
            // split one message into two.
            Assert.DoesNotContain('\n', line);
            Assert.Equal((sent.ID, sent.Source, sent.Message, sent.Type), (got.ID, got.Source, got.Message, got.Type));
            Assert.Equal(sent.ExtraArgs, got.ExtraArgs);
        }

        [Fact]
        public void MissingFieldsStayEmpty() {
            PipeMessage got = PipeMessage.FromString("{\"ID\":\"x\"}");

            // Absent fields default to empty strings, and the type defaults to Message.
            Assert.Equal(("x", "", "", PipeMessageTypes.Message), (got.ID, got.Source, got.Message, got.Type));
        }

        [Fact]
        public void MalformedJsonThrowsWithTheCause() {
            // Exactly Exception is expected, with the method name as the message and the parse
            // error as InnerException.
            var e = Assert.Throws<Exception>(() => PipeMessage.FromString("{not json"));

            Assert.Equal("PipeMessage.FromString", e.Message);
            Assert.NotNull(e.InnerException);
        }
    }
}
