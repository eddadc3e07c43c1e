<!DOCTYPE html>
<html>
<head><title>Shop</title></head>
<body>
<div id="header">Shop</div>
<div id="ErrorLayout"><h1>Error</h1><p>The page cannot be shown.</p></div>
</body>
</html>
