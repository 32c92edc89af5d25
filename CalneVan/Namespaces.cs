// 首次提交的文件 using 了这几个命名空间，它们没有类型
namespace CalneVan.Msg { }
namespace CalneVan.ServicesCenter { }
namespace CalneVan.Helpers { }
namespace ZXMessageCenter.Message { }
