-- CopyPP database: one table per table the jobs' SQL names, with the columns it names.
CREATE TABLE comType (fCode TEXT, fName TEXT, fTop INTEGER DEFAULT 0);
CREATE TABLE comBigCate (fBigCateId TEXT, fName TEXT, fType TEXT, fCode TEXT, fTop INTEGER DEFAULT 0);
CREATE TABLE comSmallCate (fName TEXT, fType TEXT, fBigCateId TEXT, fCode TEXT, fTop INTEGER DEFAULT 0);
CREATE TABLE comDesc (fType TEXT, fName TEXT, fIMGHtm TEXT, fSmallURL TEXT, fSmallIMGHtm TEXT, fIsHide INTEGER DEFAULT 0);
CREATE TABLE pcatalog (UpId TEXT, spUrl TEXT, imgUrl TEXT, UpDesc TEXT, upUrl TEXT, up2Id TEXT, up3Id TEXT, up4Id TEXT, XXX1 TEXT DEFAULT '0');
CREATE TABLE product (PName TEXT, spUrl TEXT, Imgurl TEXT, PViewText TEXT, UpId TEXT, xxx1 TEXT DEFAULT '0');
CREATE TABLE pimginfo (xxx1 TEXT DEFAULT '0');
CREATE TABLE ProdCat (upId TEXT, upUrl TEXT, up2Id TEXT, updesc TEXT);
CREATE TABLE ProdCatCopy (upId TEXT, upUrl TEXT, up2Id TEXT, updesc TEXT);
CREATE TABLE fbok (productid TEXT);
CREATE TABLE t_copy (content TEXT, 采集类目 TEXT, 标题 TEXT, 类目 TEXT, 未发布 INTEGER);
CREATE TABLE t_option (旺旺 TEXT, QQ TEXT);
