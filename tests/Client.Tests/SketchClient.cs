using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DiscoFramework;
using FreeSkectchingApp;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCaseOrderer("NameOrderer", "Client.Tests")]

/// <summary>
/// The sketching client (FreeSkectchingApp) started once in the test process as its Main starts
/// it, with its framework pointed at the test server's port instead of 8010.
/// </summary>
public static class SketchClient
{
    public static readonly SketchingForm Form;
    public static readonly IPAddress ConfiguredServer;

    static SketchClient()
    {
        int port = TestServer.Port;
        MethodInfo main = typeof(SketchingForm).Assembly.EntryPoint;
        Thread ui = new Thread(() => main.Invoke(null, null));
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Assert.True(Wait.Until(() => Application.OpenForms.Count > 0 && Application.OpenForms[0].Visible));
        Form = (SketchingForm)Application.OpenForms[0];
        ConfiguredServer = NetworkEndPoint.Instance.ServerIP;
        PointAt(port);
    }

    public static void PointAt(int port)
    {
        NetworkEndPoint.Instance.setServerEndpoint(IPAddress.Loopback, port, "none");
    }

    /// <summary>Calls one of the form's handlers on its own thread.</summary>
    public static void Call(string handler, params object[] args)
    {
        MethodInfo method = typeof(SketchingForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        Form.Invoke(new Action(() => method.Invoke(Form, args)));
    }

    /// <summary>Clicks one of the form's buttons or menu items, as a user would.</summary>
    public static void Click(string control)
    {
        object clickable = Field<object>(control);
        Form.Invoke(new Action(() => clickable.GetType().GetMethod("PerformClick").Invoke(clickable, null)));
    }

    public static T Field<T>(string name)
    {
        return (T)typeof(SketchingForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
    }

    /// <summary>What the form's paint handler draws, on a white bitmap.</summary>
    public static Bitmap Painted()
    {
        Bitmap bitmap = new Bitmap(1200, 900);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.Clear(Color.White);
            Call("OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 1200, 900)));
        }
        return bitmap;
    }

    public static bool AllBlue(params Point[] points)
    {
        using (Bitmap painted = Painted())
            return points.All(p => painted.GetPixel(p.X, p.Y).ToArgb() == Color.Blue.ToArgb());
    }

    /// <summary>A window this test did not start: the input box or a message box.</summary>
    public static Form Dialog()
    {
        Form dialog = null;
        Wait.Until(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Visible)) != null);
        return dialog;
    }

    /// <summary>Login > Signin, typing the name into the input box.</summary>
    public static void SignIn(string name)
    {
        ToolStripMenuItem signin = Field<ToolStripMenuItem>("signupToolStripMenuItem");
        Form.BeginInvoke(new Action(signin.PerformClick));
        Form box = Dialog();
        Assert.NotNull(box);
        box.Invoke(new Action(() =>
        {
            Controls(box).OfType<TextBox>().Single().Text = name;
            Controls(box).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
        }));
        Assert.True(Wait.Until(() => box.IsDisposed || !box.Visible));
    }

    private static IEnumerable<Control> Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
    }
}

/// <summary>Runs a class's tests in the order of their names.</summary>
public class NameOrderer : ITestCaseOrderer
{
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
        return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
