namespace Quaretix.InShop.BusinessLayer { }
