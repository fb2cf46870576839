/*
 * Implements Tweener_ExampleMesh, which adds a visible Tweener.ExampleMesh named "Tweener example
 * mesh" to the document, after the same TweenerG.Expired check Tweener_AddControl makes.
 */
using Rhino;
using Rhino.Commands;
using Tweener;
using static Tweener.Atom;
using static Tweener.Atoms;

namespace TweenerPI
{
    public class TweenerExampleMesh : Command
    {
        public override string EnglishName
        { get { return "Tweener_ExampleMesh"; } }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (Tweener.TweenerG.Expired == true)
            {
                RhinoApp.WriteLine(Tweener.TweenerG.Li.Item2);
                return Result.Nothing;
            }
            doc.Objects.AddMesh(new Tweener.ExampleMesh(), new Rhino.DocObjects.ObjectAttributes() { Name = "Tweener example mesh", Visible = true });
            // The Atom gets 0 where Tweener_AddControl passes a vertex count.
            atoms.Add(new Atom(0, GetType().Name));
            return Result.Success;
        }
    }
}
