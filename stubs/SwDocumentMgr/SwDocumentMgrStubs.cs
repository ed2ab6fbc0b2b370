// Stand-in for the outside CAD document-manager API: the interfaces that ISwDMDocument13 derives
// from and takes, declared empty, since nothing in this project calls their members.
namespace SwDocumentMgr
{
    public interface ISwDMDocument2 { }
    public interface ISwDMDocument3 { }
    public interface ISwDMDocument4 { }
    public interface ISwDMDocument5 { }
    public interface ISwDMDocument6 { }
    public interface ISwDMDocument7 { }
    public interface ISwDMDocument8 { }
    public interface ISwDMDocument9 { }
    public interface ISwDMDocument10 { }
    public interface ISwDMDocument12 { }
    public interface SwDMSearchOption { }
}
