using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The ASI controller's parameter list and detail pages, over the display's Modbus pass-through.</summary>
    [Collection("App")]
    public class AsiToolsTests
    {
        readonly AppFixture app;
        public AsiToolsTests(AppFixture app) => this.app = app;

        ushort[] Registers => app.Display.Display.Asi.Registers;

        /// <summary>Opens the list and imports an XML file of those values at addresses 0, 1, 2 (the controller's current and voltage ratings, then one more).</summary>
        string ImportList(params short[] values)
        {
            var file = Path.Combine(app.DataDir, $"asi-{string.Join("-", values)}.xml");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfSerializableParameter>" + string.Concat(values.Select((v, i) =>
                $"<SerializableParameter><Address>{i}</Address><Value>{v}</Value></SerializableParameter>")) + "</ArrayOfSerializableParameter>");
            app.Open("ASI parameters");
            Assert.Contains("[pick a file]", app.Do("tap Get display stats")); // the import's toolbar item
            return app.Do("answer " + file);
        }

        [Fact]
        public void ParameterListIsWrittenToTheControllerReadBackAndExported()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("ASI");
            try
            {
                Assert.Contains("(tap) 2 | Unknown param | 77", ImportList(30, 60, 77));
                Assert.Contains("Asi Settings Write successfully", app.DoUntil("tap Write to controller", "Asi Settings Write"));
                Assert.Equal(new ushort[] { 30, 60, 77 }, Registers.Take(3));

                Assert.Contains("(tap) 2 | Unknown param | 0", ImportList(0, 0, 0));
                var screen = app.DoUntil("tap Read from controller", "Asi Settings Read");
                Assert.Contains("Asi Settings Read successfully", screen);
                Assert.Contains("(tap) 2 | Unknown param | 77", app.Do("show"));

                screen = app.DoUntil("tap Export to CSV", "[share]"); // the export's toolbar item
                var exported = screen.Split('\n').First(l => l.StartsWith("[share]"));
                var xml = System.Xml.Linq.XDocument.Load(exported.Substring(exported.IndexOf(": ") + 2).Trim());
                Assert.Equal(new[] { "0=30", "1=60", "2=77" }, xml.Root.Elements().Select(e => $"{e.Element("Address").Value}={e.Element("Value").Value}"));
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        [Fact]
        public void ParameterDetailAndAutotuneWriteTheControllersRegistersAndReadThemBack()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("ASI");
            try
            {
                ImportList(30, 60, 77);
                var screen = app.Do($"tap {app.Phone.Targets.First(t => t.Text == "2 | Unknown param | 77").Number}");
                Assert.Contains("== ASI parameter detail ==", screen);
                var value = app.Num("Register value", "entry");
                app.Do($"type {value} 88");
                Assert.Contains("Write successfully", app.DoUntil("tap Write", "Write"));
                Assert.Equal(88, Registers[2]);
                app.Do($"type {value} 99");
                Assert.Contains("Read successfully", app.DoUntil("tap Read", "Read "));
                Assert.Equal("88", app.Value(value));
                // the list shows what the controller holds
                Assert.Contains("(tap) 2 | Unknown param | 88", app.Do("back"));

                // autotune: what the controller measures in its static test, Rs, Ls (registers 425, 426) and the rated speed (462)
                (Registers[425], Registers[426], Registers[462]) = ((ushort)120, (ushort)340, (ushort)3900);
                app.Open("ASI settings");
                app.Do("tap Advanced");
                app.Do("tap Autotune");
                Assert.Contains("[loading done] Reading static params", app.DoUntil("tap Next", "[loading done]"));
                Assert.Equal(Registers[71].ToString(), app.Value(app.Num("Rated motor current", "entry")));
                app.Do("tap Start");
                Assert.True(app.WaitFor(() => Registers[481] == 1), "the static test was not started");
                Assert.Contains("[loading done] Reading static autotune params", app.DoUntil("tap End", "[loading done]"));
                Assert.Equal(0, Registers[481]);
                Assert.Equal("120", app.Value(app.Num("Rs", "entry")));
                app.Do("tap Copy");
                app.Do($"type {app.Num("Rated motor current", "entry")} 31");
                app.Do($"type {app.Num("Motor pole pairs", "entry")} 8");
                app.Do($"type {app.Num("Gear ratio", "entry")} 5");
                app.Do("tap Next");
                // rated current, rated speed, Ls, Rs, pole pairs, gear ratio
                Assert.True(app.WaitFor(() => Registers[226] == 5), "the static parameters were not written");
                Assert.Equal(new ushort[] { 31, 3900, 340, 120, 8 }, new[] { 71, 72, 74, 75, 78 }.Select(r => Registers[r]));
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }
    }
}
