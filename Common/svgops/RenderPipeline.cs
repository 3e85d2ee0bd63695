using System;
using System.Drawing;
using System.Threading;

namespace Common.svgops
{
    /// <summary>
    /// Renders on a background thread: Render hands over the arguments of the render delegate,
    /// the thread calls it under the shared lock and reports the bitmap through onRenderComplete.
    /// Requests that arrive while a render runs collapse into one, made with the newest arguments.
    /// </summary>
    public class RenderPipeline : IDisposable
    {
        public delegate void RenderComplete(int id, Bitmap render);
        public event RenderComplete onRenderComplete;

        private readonly Delegate render;
        private readonly int id;
        private readonly object renderLock;
        private readonly AutoResetEvent requested = new AutoResetEvent(false);
        private readonly Thread worker;
        private object[] pending;
        private volatile bool disposed;

        /// <summary>
        /// render is called with the arguments given to Render and returns a Bitmap of the
        /// graphic's size; id names the pipeline in onRenderComplete.
        /// </summary>
        public RenderPipeline(Delegate render, Size size, int id, object renderLock)
        {
            this.render = render;
            this.id = id;
            this.renderLock = renderLock;
            worker = new Thread(Run) { IsBackground = true, Name = "RenderPipeline " + id + " " + size };
            worker.Start();
        }

        public void Render(object[] arguments)
        {
            Interlocked.Exchange(ref pending, arguments);
            requested.Set();
        }

        private void Run()
        {
            while (true)
            {
                requested.WaitOne();
                if (disposed) return;
                object[] arguments = Interlocked.Exchange(ref pending, null);
                if (arguments == null) continue;
                Bitmap result;
                lock (renderLock)
                {
                    result = (Bitmap)render.DynamicInvoke(arguments);
                }
                RenderComplete handler = onRenderComplete;
                if (handler != null) handler(id, result);
            }
        }

        public void Dispose()
        {
            disposed = true;
            requested.Set();
        }
    }
}
