// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.pdf.actions): the actions of the book's
// annotations, read from their dictionaries (/AA /D = mouse button pressed; /S /URI).
using System;
using foxit.pdf.annots;
using foxit.pdf.objects;
using PdfSharp.Pdf;

namespace foxit.pdf.actions
{
    public class Action : IDisposable
    {
        public enum Type
        {
            e_TypeUnknown = 0,
            e_TypeURI = 6
        }

        internal readonly PdfDictionary dict_;

        internal Action(PdfDictionary dict)
        {
            dict_ = dict;
        }

        protected Action(Action action) : this(action.dict_)
        {
        }

        public bool IsEmpty()
        {
            return dict_ == null;
        }

        public new Type GetType()
        {
            return dict_.Elements.GetName("/S") == "/URI" ? Type.e_TypeURI : Type.e_TypeUnknown;
        }

        public void Dispose()
        {
        }
    }

    public class URIAction : Action
    {
        public URIAction(Action action) : base(action)
        {
        }
    }

    public class AdditionalAction : IDisposable
    {
        public enum TriggerEvent
        {
            e_TriggerAnnotMouseButtonPressed
        }

        private readonly PdfDictionary aa_;

        public AdditionalAction(Annot annot)
        {
            aa_ = PDFObject.Resolve(annot.state_.dict_.Elements["/AA"]) as PdfDictionary;
        }

        /// <summary>
        /// An empty action when the annotation has none for the trigger.
        /// </summary>
        public Action GetAction(TriggerEvent trigger)
        {
            return new Action(aa_ == null ? null : PDFObject.Resolve(aa_.Elements["/D"]) as PdfDictionary);
        }

        public void Dispose()
        {
        }
    }
}
